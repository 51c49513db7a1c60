/// <summary>
/// Float to int, truncating toward zero.
/// </summary>
public class Util { public static int Int(float value) { return (int)value; } }
