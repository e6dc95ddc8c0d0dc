/*
 * Lists the icon shapes as a plain enum without explicit values, so each member's number is its
 * position from zero and reordering members renumbers those after it.
 */
namespace Teeth
{
    // Значки кодекса, обетов и узлов.
    public enum IconShape
    {
        Square,
        Diamond,
        Star,
        Heart,
        Skull,
        Tooth,
        Timer,
        Dash,
        Soul,
        GreatSoul,
        Coin,
        Oath,
        Helmet,
        Tree,
        Eye,
        Shield,
        Gear,
        Flame,
        Flask,
        Ring,
        Cross,
        Globe,
        Tag,
        Chest,
        Swords,
    }
}
