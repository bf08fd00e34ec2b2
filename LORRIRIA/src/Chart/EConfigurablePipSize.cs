namespace LORRIRIA.Chart {
	/// <summary>
	/// Price step of the chart's Y scale. Default takes the symbol's own pip size for the scale's
	/// decimals; Symbol (a new template's choice) steps the scale by that pip size; the others are
	/// fixed steps from 10 down to 0.0001.
	/// </summary>
	public enum EConfigurablePipSize {
		Default,
		TensOfUnits,
		Unit,
		TenTenth,
		Hundredth,
		Thousandth,
		TenMillionth,
		Symbol
	}
}
