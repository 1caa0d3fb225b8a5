/*
 * Three handler signatures for surface press, move and release, each carrying the sender and a
 * Vector2 position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace BelteZo.Xna.Tools
{
    public delegate void SurfacePressedHandler(object sender, Vector2 position);

    public delegate void SurfaceMovedHandler(object sender, Vector2 position);

    public delegate void SurfaceReleasedHandler(object sender, Vector2 position);
}
