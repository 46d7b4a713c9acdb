/*
 * Formats integer money amounts with space-grouped thousands and no decimals, optionally adding a
 * plus sign before positive values.
 */
using System.Globalization;

public static class FxMoneyFormatter
{
	private static NumberFormatInfo nfi;

	static FxMoneyFormatter()
	{
		nfi = (NumberFormatInfo)CultureInfo.InvariantCulture.NumberFormat.Clone();
		nfi.NumberDecimalDigits = 0;
		nfi.NumberGroupSeparator = " ";
	}

	public static string FormatMoney(int val, bool showPlusSign = false)
	{
		string text = val.ToString("N", nfi);
		// Zero gets no sign, and 1500 becomes "+1 500".
		if (showPlusSign && val > 0)
		{
			text = "+" + text;
		}
		return text;
	}
}
