/*
 * Names the application's window kinds. Each member gets display text from its Description and is
 * marked for data contract serialization by EnumMember.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.AppTemplate {
	/// <summary>
	/// Members take implicit values 0 to 9 in declared order, so inserting or reordering members
	/// changes the number stored for every later member.
	/// </summary>
	[Serializable]
	public enum EWindowType {
		[Description("Open Orders")]
		[EnumMember()]
		OpenOrders,

		[Description("Pending Orders")]
		[EnumMember()]
		PendingOrders,

		[Description("Order History")]
		[EnumMember()]
		OrdersHistory,

		[Description("Basket Orders")]
		[EnumMember()]
		BasketOrders,

		[Description("Account Info")]
		[EnumMember()]
		AccountInfo,

		[Description("Advanced Market Rate")]
		[EnumMember()]
		AdvancedMarketRate,

		[Description("Market Watch")]
		[EnumMember()]
		MarketWatch,

		[Description("Journal")]
		[EnumMember()]
		Journal,

		[Description("Power Fundy Actual")]
		[EnumMember()]
		PFActual,

		[Description("Power Fundy Historical")]
		[EnumMember()]
		PFHistorical,
	}
}
