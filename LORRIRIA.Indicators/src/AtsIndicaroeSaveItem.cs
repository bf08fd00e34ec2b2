/*
 * A serializable series property that also carries an integer Id, which the parameterless
 * constructor sets to -1.
 */
using System;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using NLog;

namespace LORRIRIA.Indicators
{
	[Serializable]
	public class AtsIndicaroeSaveItem : SeriesProperty
	{
		public AtsIndicaroeSaveItem( string name, int id )
			: base( name )
		{
			Id = id;
		}

		public AtsIndicaroeSaveItem()
		{
			Id = -1;
		}

		public int Id { get; set; }
	}
}
