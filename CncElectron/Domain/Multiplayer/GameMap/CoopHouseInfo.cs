/*
 * Holds one co-op house's side, color and starting location as integers, all set together by the
 * constructor.
 */
namespace CncElectron.Domain.Multiplayer.GameMap
{
    public struct CoopHouseInfo
    {
        public int Side;

        public int Color;

        public int StartingLocation;

        public CoopHouseInfo(int side, int color, int startingLocation)
        {
            this.Side = side;
            this.Color = color;
            this.StartingLocation = startingLocation;
        }
    }
}
