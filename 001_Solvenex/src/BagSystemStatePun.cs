/*
 * Holds one player's money and soul totals with their id.
 */
using Photon.Pun;

namespace Solvenex
{
    public class BagSystemStatePun
    {
        public int money = 0;
        public int soul = 0;
        public int player_id = 0;
    }
}
