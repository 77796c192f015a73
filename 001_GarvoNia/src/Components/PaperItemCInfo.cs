/*
 * Declares a delegate type for handlers that receive a PaperItemBase.
 */
namespace GarvoNia.Components
{
    public delegate void SetWallPaperFunc(PaperItemBase item);
}
