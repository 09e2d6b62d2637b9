/*
 * An ItemIcon that adds no behaviour of its own to the base.
 */
using UnityEngine;

public class HeroEquipmentIcon : ItemIcon
{

}
