/*
 * Turns each frame's touch points into pressed, moved and released events for one rectangular
 * area, following one finger at a time. Update is meant to be called with each new
 * TouchCollection. idTouch carries the followed finger's Id between calls. Every event reports the
 * point relative to Position.
 */
namespace BelteZo.Xna.Tools
{
    using System;
    using System.Linq;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input.Touch;

    public class TouchScreen
    {
        /// <summary>
        /// -1 means no finger is being followed; otherwise it holds the TouchLocation.Id taken at
        /// the press.
        /// </summary>
        private int idTouch = -1;
        private Vector2 center = Vector2.Zero;

        public TouchScreen(Vector2 position, int width, int height)
        {
            this.Position = position;
            this.Width = width;
            this.Height = height;
        }

        public Vector2 Position { get; set; }

        #region Event

        public event SurfacePressedHandler SurfacePressed;
        public event SurfaceReleasedHandler SurfaceReleased;
        public event SurfaceMovedHandler SurfaceMoved;

        #endregion

        #region Update

        public void Update(TouchCollection touchs)
        {
            // Position is truncated to whole pixels, and Contains counts the left and top edges
            // but not the right and bottom ones.
            Rectangle screen = new Rectangle((int)Position.X, (int)Position.Y, Width, Height);

            for (int i = 0; i < touchs.Count; i++)
            {
                TouchLocation touch;
                touch = touchs[i];

                if (idTouch == -1)
                {
                    if (screen.Contains((int)touch.Position.X, (int)touch.Position.Y))
                    {
                        // The first point found inside the area ends this frame's scan: in any
                        // state but Pressed it starts no gesture.
                        if (touch.State != TouchLocationState.Pressed)
                            return;

                        if(SurfacePressed != null)
                            SurfacePressed(this, touch.Position - this.Position);
                        idTouch = touch.Id;
                        return;
                    }
                }
                else if (touch.Id == idTouch)
                {
                    // Released, Pressed or Invalid for the followed Id all end the gesture, even
                    // after the finger has left the area.
                    if (touch.State != TouchLocationState.Moved)
                    {
                        if(SurfaceReleased != null)
                            SurfaceReleased(this, touch.Position - this.Position);
                        idTouch = -1;
                    }
                    else if (SurfaceMoved != null)
                    {
                        SurfaceMoved(this, touch.Position - this.Position);
                    }
                }
            }
        }

        #endregion

        #region Properties Common

        public int Width { get; set; }

        public int Height { get; set; }

        public Vector2 Center
        {
            get
            {
                // Computed on the first read that finds it zero and then cached; the halves use
                // integer division, so Width 101 and Height 60 give (50, 30).
                if (center == Vector2.Zero)
                {
                    center = new Vector2(Width / 2, Height / 2);
                }

                return center;
            }
        }

        #endregion
    }
}
