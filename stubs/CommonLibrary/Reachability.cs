// Stand-in for the maker's utility library (CommonLibrary): network reachability, implemented by the platform.
namespace CommonLibrary.Network
{
    public abstract class Reachability
    {
        public abstract bool IsHostReachable(string url);
    }
}
