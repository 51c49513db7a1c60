/// <summary>
/// Float to int, truncating toward zero. The same helper goes by two names, f and Util.
/// </summary>
public class Util { public static int Int(float value) { return (int)value; } }
public class f : Util { }
