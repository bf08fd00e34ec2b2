// Stand-in for the data model of ModulusFE's technical-analysis SDK (ModulusFE.Tasdk): Field, Recordset
// and Navigator, holding the values the indicator functions read and write.
using System.Collections.Generic;
using System.Linq;

namespace ModulusFE.Tasdk
{
	/// <summary>A named column of nullable values, addressed by 1-based record number.</summary>
	public class Field
	{
		readonly double?[] values;

		public Field(int recordCount, string name)
		{
			values = new double?[recordCount + 1];
			Name = name;
		}

		internal Field(string name, double?[] data) : this(data.Length, name)
		{
			data.CopyTo(values, 1);
		}

		public string Name { get; }

		public int RecordCount => values.Length - 1;

		/// <summary>Value of a record; records outside 1..RecordCount (and record 0) read as null.</summary>
		public double? Value(int record) => record >= 0 && record < values.Length ? values[record] : null;

		public void Value(int record, double? value) => SetValue(record, value);

		public void SetValue(int record, double? value)
		{
			if (record >= 0 && record < values.Length) values[record] = value;
		}

		/// <summary>Value of a record as a number, null reading as 0.</summary>
		public double ValueEx(int record) => Value(record) ?? 0;

		internal double?[] Data => values.Skip(1).ToArray();
	}

	/// <summary>An ordered set of fields, looked up by name.</summary>
	public class Recordset
	{
		internal readonly List<Field> Fields = new List<Field>();

		public void AddField(Field field) => Fields.Add(field);

		public Field GetField(string name) => Fields.LastOrDefault(f => f.Name == name);

		public double? Value(string name, int record) => GetField(name)?.Value(record);

		internal Recordset Add(string name, double?[] data)
		{
			AddField(new Field(name, data));
			return this;
		}
	}

	/// <summary>Cursor over a recordset; the functions take their data from the recordset or fields passed beside it.</summary>
	public class Navigator
	{
		public Recordset Recordset_ { get; set; }
	}
}
