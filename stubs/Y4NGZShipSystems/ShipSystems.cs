// Stand-in for the ShipSystems store add-on, which no registry serves: the provider that hands
// the store each item of the game terminal by index.
using System.Runtime.CompilerServices;

namespace Y4NGZShipSystems
{
    public class ShopDataProvider
    {
        private readonly Terminal _terminal;

        public ShopDataProvider(Terminal terminal)
        {
            _terminal = terminal;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetItem(int index, out Item item)
        {
            Item[] items = _terminal.buyableItemsList;
            bool inside = index >= 0 && index < items.Length;
            item = inside ? items[index] : null;
            return inside;
        }
    }
}
