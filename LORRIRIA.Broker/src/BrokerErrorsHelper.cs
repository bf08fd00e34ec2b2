using System.Globalization;

namespace LORRIRIA.Broker
{
	/// <summary>
	/// Texts of the error codes that DemoBroker returns in its action results.
	/// </summary>
	internal static class BrokerErrorsHelper
	{
		public static string GetErrorMessage(int code)
		{
			switch (code)
			{
				case 3:
					return "There is no account with this id.";
				case 30:
					return "Invalid symbol.";
				case 36:
					return "No actual price available.";
				case 40:
					return "Order not found.";
				case 1005:
					return "Order with this ticket already exists.";
				default:
					return "Error " + code.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
