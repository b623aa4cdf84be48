// Stand-in for the game's own types that the store code reads: an item and the terminal that
// lists the items for sale. The game is a host program that no registry serves.
public class Item
{
    public string itemName;
}

public class Terminal
{
    public Item[] buyableItemsList;
}
