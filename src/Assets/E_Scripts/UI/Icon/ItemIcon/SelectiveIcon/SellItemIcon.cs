/// <summary>
/// Item icon type that adds nothing to ItemIcon's own behaviour.
/// </summary>
public class SellItemIcon : ItemIcon
{

}
