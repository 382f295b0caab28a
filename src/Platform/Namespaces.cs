// The maker's utility library's namespace that ResultView imports; nothing in it is called.
namespace CommonLibrary.Runtime { }
