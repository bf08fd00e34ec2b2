using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.Logger;
using NLog;

namespace LORRIRIA.Indicators
{
	public class BarsProvider : IBarsSubscriber
	{
		private IBarsSource barsSource;
		private readonly IChart chart;
		private CustomCalculatedIndicator indicator;

		public BarsProvider( IChart chart, CustomCalculatedIndicator indicator )
		{
			this.chart = chart;

			SetIndicator( indicator );
		}

		public CustomCalculatedIndicator Indicator
		{
			get { return indicator; }
		}

		private void SetIndicator( CustomCalculatedIndicator _indicator )
		{
			indicator = _indicator;
		}

		public double PipSize
		{
			get
			{
				if( chart == null )
					return 0.01;

				return chart.Pips;
			}
		}

		public void Run( IBarsSource source, ChartSelection selection )
		{
			// Unsubscribing first stops a second Run from leaving this provider attached to two
			// sources.
			Stop();

			barsSource = source;
			barsSource.Subscribe( this, selection );
		}

		public void Stop()
		{
			if( barsSource != null )
				barsSource.Unsubscribe( this );
		}

		public void OnBars( ReadOnlyCollection<BarData> bars, bool? wasBarAdded )
		{
			// Only the last RecordCount bars are kept, so the indicator length matches the chart.
			// If there are fewer bars than RecordCount, Skip gets a negative count and keeps them
			// all.
			var barsList = bars.ToList().Skip( bars.Count - chart.RecordCount ).ToList();

			//As indicators are calculate using old ModulusFX library there could be memory leaks when
			//we will create new indicator every time as old one is not being removed
			//We will just use one indicator and perform calculation in another thread
			Task.Factory.StartNew( () =>
			{
				try
				{
					// The flag goes on as it came: the indicator throttles quotes that added no bar.
					indicator.OnBars( barsList, wasBarAdded );
				}
				catch( Exception ex )
				{
					// Exceptions are logged and swallowed, because nothing observes this task.
					LoggerFactory.Default.Warn( ex );
				}
			} );
		}
	}
}
