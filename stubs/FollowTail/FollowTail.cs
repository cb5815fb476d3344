// Stands in for the FollowTail plug-in (namespace ODDGames.FollowTail); the program calls nothing in it.
namespace ODDGames.FollowTail
{
    internal class FollowTailPlaceholder { }
}
