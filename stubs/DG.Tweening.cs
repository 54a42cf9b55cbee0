// Stand-in for DOTween, which no registry serves here: GameManager imports the namespace and calls
// nothing in it, so it holds no members.
namespace DG.Tweening
{
	internal static class Placeholder
	{
	}
}
