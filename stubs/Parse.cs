// Stand-in for the Parse SDK. This is a stand-in: the game only has `using Parse;` and calls nothing
// in it, so one empty marker type is all there is, since C# has no empty namespaces.
namespace Parse {
	// Marks the namespace; nothing uses it.
	public static class ParseStandIn {
	}
}
