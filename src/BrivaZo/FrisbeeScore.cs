/*
 * Immutable pair of whole-metre distances: how far a frisbee was thrown and how far it landed from
 * the pole. TargetFlag stores one per player.
 */
namespace BrivaZo
{
    public readonly struct FrisbeeScore
    {
        public FrisbeeScore(int throwDistanceInMetres, int distanceToPoleInMetres)
        {
            ThrowDistanceInMetres = throwDistanceInMetres;
            DistanceToPoleInMetres = distanceToPoleInMetres;
        }

        public int ThrowDistanceInMetres { get; }
        public int DistanceToPoleInMetres { get; }
    }
}
