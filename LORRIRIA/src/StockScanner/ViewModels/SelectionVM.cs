/*
 * Holds a scanner's bar selection (periodicity, interval and bar count) with change notification,
 * and converts it to and from the SelectionM that ScannerVM passes to each item's start.
 */
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.StockScanner.Models;

namespace LORRIRIA.StockScanner.ViewModels
{
	public class SelectionVM : ViewModelBase
	{
		private int _barsAmount;
		private int _interval;
		private EPeriodicity _periodicity;

		public int Interval
		{
			get
			{
				return _interval;
			}
			set
			{
				if (value == _interval)
				{
					return;
				}
				_interval = value;
				OnPropertyChanged("Interval");
			}
		}
		public int BarsAmount
		{
			get
			{
				return _barsAmount;
			}
			set
			{
				if (value == _barsAmount)
				{
					return;
				}
				_barsAmount = value;
				OnPropertyChanged("BarsAmount");
			}
		}

		public EPeriodicity Periodicity
		{
			get
			{
				return _periodicity;
			}
			set
			{
				if (value == _periodicity)
				{
					return;
				}
				_periodicity = value;
				OnPropertyChanged("Periodicity");
			}
		}

		/// <summary>
		/// The getter returns a new SelectionM on each call, so changes to it do not reach this
		/// object. The setter copies field by field, raising change only for fields that differ.
		/// </summary>
		public SelectionM Model
		{
			get
			{
				return new SelectionM
				{
					Periodicity = Periodicity,
					Interval = Interval,
					BarsAmount = BarsAmount
				};
			}
			set
			{
				Periodicity = value.Periodicity;
				Interval = value.Interval;
				BarsAmount = value.BarsAmount;
			}
		}
	}
}
