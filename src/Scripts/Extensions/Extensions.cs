// Named by GalleryPage's using directive only; it holds no types.
namespace BraviLor.Scripts.Extensions
{
}
