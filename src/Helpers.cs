public static class Helpers {
	private static readonly int[] romanValues = {1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1};
	private static readonly string[] romanNumerals = {"M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I"};
	
	// e.g. 4 gives IV and 1994 gives MCMXCIV; there is no numeral for 0 or less, so they give ""
	public static string NumberToRoman(int number) {
		string roman = string.Empty;
		for (int i = 0; i < romanValues.Length; i++) {
			while (number >= romanValues[i]) {
				roman += romanNumerals[i];
				number -= romanValues[i];
			}
		}
		return roman;
	}
}
