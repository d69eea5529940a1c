/*
 * Names the kinds of entry a navigation menu can hold, from folders and assets to site plans and
 * the local area.
 */
namespace BraviLor.Scripts.Models
{
    public enum NavigationItemType
    {
        Folder,
        Asset,
        WebAsset,
        RoomPlanner,
        Gallery,
        Availability,
        Siteplan,
        Masterplan,
        Siteplan3d,
        LocalArea
    }
}
