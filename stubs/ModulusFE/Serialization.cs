// Stand-in for the value encoding of the ModulusFE StockChartX charting library's saved drawings: writes a drawing's
// arguments and dialog settings (text, numbers, enums, colours, brushes, fonts, Fibonacci and pitchfork levels, points)
// with a type tag each, so a chart's saved drawings read back with the same values. A value of another type is saved
// as null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ModulusFE.LineStudies;

namespace ModulusFE
{
	internal static class StudyValues
	{
		enum Tag : byte { Null, String, Bool, Int, Long, Double, Enum, DateTime, Color, Brush, FiboNumbers, PitchforkLevels, FontFamily, FontWeight, FontStyle, TextDecorations, Point, Bytes, Array }

		public static void Write(BinaryWriter writer, object value)
		{
			switch (value)
			{
				case string text: writer.Write((byte)Tag.String); writer.Write(text); break;
				case bool flag: writer.Write((byte)Tag.Bool); writer.Write(flag); break;
				case int number: writer.Write((byte)Tag.Int); writer.Write(number); break;
				case long number: writer.Write((byte)Tag.Long); writer.Write(number); break;
				case double number: writer.Write((byte)Tag.Double); writer.Write(number); break;
				case Enum item:
					writer.Write((byte)Tag.Enum);
					writer.Write(item.GetType().AssemblyQualifiedName);
					writer.Write(Convert.ToInt64(item));
					break;
				case DateTime date: writer.Write((byte)Tag.DateTime); writer.Write(date.Ticks); break;
				case Color color: writer.Write((byte)Tag.Color); WriteColor(writer, color); break;
				case SolidColorBrush brush: writer.Write((byte)Tag.Brush); WriteColor(writer, brush.Color); writer.Write(brush.Opacity); break;
				case FibonacciNumbers numbers:
					writer.Write((byte)Tag.FiboNumbers);
					writer.Write(numbers.Count);
					foreach (var n in numbers) { writer.Write(n.Show); writer.Write(n.Number); WriteColor(writer, n.Color); }
					break;
				case PitchforkLevels levels:
					writer.Write((byte)Tag.PitchforkLevels);
					writer.Write(levels.Count);
					foreach (var l in levels) { writer.Write(l.Show); writer.Write(l.Level); WriteColor(writer, l.Color); }
					break;
				case FontFamily family: writer.Write((byte)Tag.FontFamily); writer.Write(family.Source); break;
				case FontWeight weight: writer.Write((byte)Tag.FontWeight); writer.Write(weight.ToOpenTypeWeight()); break;
				case FontStyle style: writer.Write((byte)Tag.FontStyle); writer.Write(style == FontStyles.Italic ? 1 : style == FontStyles.Oblique ? 2 : 0); break;
				case TextDecorationCollection decorations:
					writer.Write((byte)Tag.TextDecorations);
					writer.Write(decorations.Count);
					foreach (var d in decorations) writer.Write((int)d.Location);
					break;
				case Point point: writer.Write((byte)Tag.Point); writer.Write(point.X); writer.Write(point.Y); break;
				case byte[] bytes: writer.Write((byte)Tag.Bytes); writer.Write(bytes.Length); writer.Write(bytes); break;
				case object[] items:
					writer.Write((byte)Tag.Array);
					writer.Write(items.Length);
					foreach (var item in items) Write(writer, item);
					break;
				default: writer.Write((byte)Tag.Null); break;
			}
		}

		public static object Read(BinaryReader reader)
		{
			switch ((Tag)reader.ReadByte())
			{
				case Tag.String: return reader.ReadString();
				case Tag.Bool: return reader.ReadBoolean();
				case Tag.Int: return reader.ReadInt32();
				case Tag.Long: return reader.ReadInt64();
				case Tag.Double: return reader.ReadDouble();
				case Tag.Enum:
					var type = Type.GetType(reader.ReadString());
					var value = reader.ReadInt64();
					return type != null && type.IsEnum ? Enum.ToObject(type, value) : null;
				case Tag.DateTime: return new DateTime(reader.ReadInt64());
				case Tag.Color: return ReadColor(reader);
				case Tag.Brush: return new SolidColorBrush(ReadColor(reader)) { Opacity = reader.ReadDouble() };
				case Tag.FiboNumbers:
					var numbers = new FibonacciNumbers();
					for (var count = reader.ReadInt32(); count > 0; count--) numbers.Add(new FiboNumber(reader.ReadBoolean(), reader.ReadDouble(), ReadColor(reader)));
					return numbers;
				case Tag.PitchforkLevels:
					var levels = new PitchforkLevels();
					for (var count = reader.ReadInt32(); count > 0; count--) levels.Add(new PitchforkLevel(reader.ReadBoolean(), reader.ReadDouble(), ReadColor(reader)));
					return levels;
				case Tag.FontFamily: return new FontFamily(reader.ReadString());
				case Tag.FontWeight: return FontWeight.FromOpenTypeWeight(reader.ReadInt32());
				case Tag.FontStyle:
					var style = reader.ReadInt32();
					return style == 1 ? FontStyles.Italic : style == 2 ? FontStyles.Oblique : FontStyles.Normal;
				case Tag.TextDecorations:
					var decorations = new TextDecorationCollection();
					for (var count = reader.ReadInt32(); count > 0; count--) decorations.Add(new TextDecoration { Location = (TextDecorationLocation)reader.ReadInt32() });
					return decorations;
				case Tag.Point: return new Point(reader.ReadDouble(), reader.ReadDouble());
				case Tag.Bytes: return reader.ReadBytes(reader.ReadInt32());
				case Tag.Array: return Enumerable.Range(0, reader.ReadInt32()).Select(i => Read(reader)).ToArray();
				default: return null;
			}
		}

		/// <summary>The settings a drawing's dialog edits, in name order.</summary>
		public static List<System.Reflection.PropertyInfo> DialogProperties(LineStudy study) =>
			study.GetType().GetProperties().Where(p => p.CanRead && p.CanWrite && p.IsDefined(typeof(DialogPropertyAttribute), true)).OrderBy(p => p.Name).ToList();

		static void WriteColor(BinaryWriter writer, Color color) => writer.Write(new[] { color.A, color.R, color.G, color.B });

		static Color ReadColor(BinaryReader reader)
		{
			var argb = reader.ReadBytes(4);
			return Color.FromArgb(argb[0], argb[1], argb[2], argb[3]);
		}
	}
}
