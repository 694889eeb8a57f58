/*
 * Kinds of user interaction with the map or its markers.
 */
namespace ExtendedMap.Models
{
	public enum MapActionType : int
	{
		MapLongPress = 0,
		MapClicked = 1,
		MarkerPopupInfoClicked = 2,
		MarkerClicked = 3
	}
}
