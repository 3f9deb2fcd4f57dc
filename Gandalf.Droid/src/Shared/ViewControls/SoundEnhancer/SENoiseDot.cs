/*
 * Draws one dot of the noise animation on a canvas. It has two drawing modes. In the normal mode a
 * dot is either dead (a faint background disc) or alive (echo rings and a pulsing core), and the
 * caller picks which group to draw with the deadOnes flag. In the automatic mode every dot runs a
 * colour-and-ring cycle and draws only on the pass where deadOnes is false. Each dot keeps its own
 * position, size and phase offset. All dots share two static paints, so every draw call sets the
 * colour, alpha, style and stroke width it needs before it draws.
 */
using Android.Graphics;
using Android.Widget;
using Gandalf.Droid.Extensions;

namespace Gandalf.Droid.Shared.ViewControls.SoundEnhancer
{
    internal class SENoiseDot
    {
        /// <summary>
        /// Shared by every dot and changed on each draw, so no setting from an earlier draw can be
        /// relied on.
        /// </summary>
        private static Paint paint;

        /// <summary>
        /// Translucent fill for dead dots: an alpha of 51 out of 255 is about 20% opacity.
        /// </summary>
        private static Paint background;

        private float x;

        private float y;

        /// <summary>
        /// Shifts this dot's phase so that dots sharing the same clock do not pulse in step.
        /// </summary>
        private long timeOffset;

        private float radius;

        /// <summary>
        /// Compared with model.AlivePoint to decide whether the dot counts as alive, and by how
        /// much.
        /// </summary>
        private float alive;

        private Gandalf.Views.SoundEnhancer.NoiseDotModel model;

        /// <summary>
        /// The animation clock, set by the owner before drawing; both lifetime properties read it.
        /// </summary>
        internal long Time
        {
            get;
            set;
        }

        #region Static

        static SENoiseDot()
        {
            paint = new Paint();
            background = new Paint();

            paint.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
            paint.AntiAlias = false;

            background.SetStyle(Paint.Style.Fill);
            background.Color = SharedThemeManager.DarkTheme.Background3.ToDroidColor();
            background.Alpha = 51;
            background.AntiAlias = false;
        }

        #endregion

        public SENoiseDot(Gandalf.Views.SoundEnhancer.NoiseDotModel model, float x, float y, long timeOffset, float alive, float radius)
        {
            this.model = model;
            this.x = x;
            this.y = y;
            this.timeOffset = timeOffset;
            this.alive = alive;
            this.radius = radius;
        }

        /// <summary>
        /// Position within one normal cycle: the remainder of offset plus clock after whole periods
        /// of model.Time, divided by that period. The (long) cast drops any fraction of model.Time.
        /// </summary>
        private float LifeTime => (this.timeOffset + this.Time) % (long)this.model.Time / this.model.Time;

        /// <summary>
        /// Same as LifeTime but over a period twice as long. The offset is doubled too, so each dot
        /// keeps the same fraction of phase shift. Example: offset 300, Time 1000, model.Time 2000
        /// gives (600+1000) % 4000 / 4000 = 0.4.
        /// </summary>
        private float AutoLifeTime => (this.timeOffset * 2 + this.Time) % ((long)this.model.Time * 2) / (this.model.Time * 2f);

        /// <summary>
        /// Restores the brand colour on the shared paint first, because both draw methods overwrite
        /// its ARGB, style and stroke width.
        /// </summary>
        internal void Draw(Android.Graphics.Canvas g, bool deadOnes, bool inAuto)
        {
            SENoiseDot.paint.Color = SharedThemeManager.DarkTheme.Brand.ToDroidColor();
            SENoiseDot.paint.AntiAlias = false;

            if (inAuto)
            {
                this.DrawAutoMode(g, deadOnes);
            }
            else
            {
                this.DrawNormal(g, deadOnes);
            }
        }

        /// <summary>
        /// Save and Translate let every oval be drawn around the origin, and the finally block
        /// restores the canvas even on the early return.
        /// </summary>
        internal void DrawAutoMode(Android.Graphics.Canvas g, bool deadOnes)
        {
            g.Save();
            try
            {
                g.Translate(this.x, this.y);

                // lt is lowered inside the ring loop, so lt2 keeps the unchanged phase for the
                // final shrink step.
                var lt = this.AutoLifeTime;
                var lt2 = lt;

                var r = this.radius;

                // In automatic mode nothing is drawn on the dead-dots pass.
                if (deadOnes)
                {
                    return;
                }

                // Phase 0 to 0.2: a disc in the background colour at alpha 51.
                if (lt < 0.2)
                {
                    SENoiseDot.paint.SetARGB(51, SharedThemeManager.DarkTheme.Background3.Red, SharedThemeManager.DarkTheme.Background3.Green, SharedThemeManager.DarkTheme.Background3.Blue);
                    SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                    g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                }
                else if (lt < 0.3)
                {
                    // Phase 0.2 to 0.3: the colour blends from background to brand while opacity
                    // rises from 0.2 to 0.8. For example, lt 0.25 gives alpha 0.5, a half mix at
                    // 0.5 opacity.
                    var alpha = (lt - 0.2f) / 0.1f;
                    var col = SharedThemeManager.DarkTheme.Background3.Mix(SharedThemeManager.DarkTheme.Brand, alpha).WithAlpha(0.2f + 0.6f * alpha);
                    SENoiseDot.paint.SetARGB((int)col.Alpha, col.Red, col.Green, col.Blue);
                    SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                    g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                }
                else if (lt < 0.5)
                {
                    // Phase 0.3 to 0.5: a solid brand disc at 0.8 plus an outline that fades in.
                    // For example, lt 0.4 gives a stroke alpha of 127.
                    var alpha = (lt - 0.3f) / 0.2f;
                    var col = SharedThemeManager.DarkTheme.Brand.WithAlpha(0.8f);
                    SENoiseDot.paint.SetARGB((int)col.Alpha, col.Red, col.Green, col.Blue);
                    SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                    g.DrawOval(-r, -r, r, r, SENoiseDot.paint);

                    SENoiseDot.paint.SetARGB((int)(255 * alpha), col.Red, col.Green, col.Blue);
                    SENoiseDot.paint.SetStyle(Paint.Style.Stroke);
                    SENoiseDot.paint.StrokeWidth = this.model.Factor;
                    g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                }
                else if (lt < 0.8)
                {
                    // The filled disc stops at 0.75, where the final shrink step below takes over.
                    if (lt < 0.75)
                    {
                        var col = SharedThemeManager.DarkTheme.Brand.WithAlpha(0.8f);
                        SENoiseDot.paint.SetARGB((int)col.Alpha, col.Red, col.Green, col.Blue);
                        SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                        g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                    }

                    // Draws up to two expanding rings. The second starts 0.05 later and uses a
                    // 0.25 span instead of 0.3, so both reach alpha 1 at lt 0.8.
                    for (int i = 0; i < 2; i++)
                    {
                        if (i == 1)
                        {
                            // Changing lt itself means the second pass sees the lagged phase.
                            lt -= 0.05f;
                        }

                        if (lt < 0)
                        {
                            break;
                        }

                        // Squaring makes growth slow at first. Once the value passes 1 the ring is
                        // finished and the loop stops.
                        var alpha = (lt - 0.5f) / ((i == 0) ? 0.3f : 0.25f);
                        alpha = alpha * alpha;

                        if (alpha > 1f)
                        {
                            break;
                        }

                        // Sine makes each ring expand and then contract back within its span,
                        // peaking at 0.8 halfway through.
                        alpha = 0.8f * (float)System.Math.Sin(alpha * System.Math.PI);

                        // Ring growth distance, scaled by this dot's share of the model radius.
                        // For example, EndRadius 30, Radius 10 and a dot radius of 10 give 20 ×
                        // 0.2 × 10 / 20 = 2.
                        var d = (this.model.EndRadius - this.model.Radius) * 0.2f * this.radius / (2 * this.model.Radius);

                        // r accumulates, so the second ring's radius builds on the first ring's
                        // enlarged radius.
                        r += d * alpha;

                        var col = SharedThemeManager.DarkTheme.Brand.WithAlpha(1f - alpha);
                        SENoiseDot.paint.SetARGB((int)col.Alpha, col.Red, col.Green, col.Blue);
                        SENoiseDot.paint.SetStyle(Paint.Style.Stroke);
                        SENoiseDot.paint.StrokeWidth = this.model.Factor;
                        g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                    }
                }

                // Final quarter of the cycle: the disc shrinks to half size at 0.875 and returns
                // to full size at 1.0. Meanwhile it fades from brand toward background, with
                // opacity dropping from 0.8 to 0.2.
                if (lt2 >= 0.75)
                {
                    r = this.radius;

                    var lt2Alpha = (lt2 - 0.75f) / 0.25f;
                    var val = (float)System.Math.Sin(lt2Alpha * System.Math.PI);
                    val = val * val;
                    r *= 1f - 0.5f * val;

                    var col = SharedThemeManager.DarkTheme.Brand.Mix(SharedThemeManager.DarkTheme.Background3, lt2Alpha).WithAlpha(0.8f - 0.6f * lt2Alpha);
                    SENoiseDot.paint.SetARGB((int)col.Alpha, col.Red, col.Green, col.Blue);
                    SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                    SENoiseDot.paint.StrokeWidth = this.model.Factor;
                    g.DrawOval(-r, -r, r, r, SENoiseDot.paint);
                }
            }
            finally
            {
                g.Restore();
            }
        }

        /// <summary>
        /// Normal mode, drawn in two passes: dead dots draw only when deadOnes is false, and live
        /// dots only when it is true.
        /// </summary>
        internal void DrawNormal(Android.Graphics.Canvas g, bool deadOnes)
        {
            g.Save();
            try
            {
                g.Translate(this.x, this.y);

                // A dot below AlivePoint is dead and only gets the faint background disc.
                if (this.alive < this.model.AlivePoint)
                {
                    if (deadOnes)      // Dead
                    {
                        return;
                    }

                    g.DrawOval(-radius, -radius, radius, radius, SENoiseDot.background);
                }
                else
                {
                    if (!deadOnes)
                    {
                        return;
                    }

                    // Splits the cycle into a fade-in (0 to 0.25), echo rings (0.25 to 0.9) and a
                    // tail (0.9 to 1). Each part is rescaled to 0..1; for example, 0.5 becomes
                    // mode 1 at (0.5 − 0.25) / 0.65 ≈ 0.385.
                    var lifeTime = this.LifeTime;

                    var mode = 0;

                    if (lifeTime < 0.25)
                    {
                        mode = 0; lifeTime = lifeTime / 0.25f;
                    }
                    else if (lifeTime < 0.9)
                    {
                        mode = 1; lifeTime = (lifeTime - 0.25f) / 0.65f;
                    }
                    else
                    {
                        mode = 2; lifeTime = (lifeTime - 0.9f) / 0.1f;
                    }

                    // How far alive exceeds AlivePoint. It is never negative here, because dead
                    // dots returned earlier.
                    var factor = System.Math.Max(0, this.alive - this.model.AlivePoint);

                    // With Damp set, a margin under 0.2 scales sizes linearly (a margin of 0.05
                    // gives 0.25). Any other positive margin counts fully.
                    if (factor > 0 && factor < 0.2 && model.Damp)
                    {
                        factor = factor / 0.2f;
                    }
                    else if (factor > 0)
                    {
                        factor = 1;
                    }

                    // A dot exactly at AlivePoint draws nothing.
                    if (factor == 0)
                    {
                        return;
                    }

                    // Fade-in: an outline at the dot's radius, reaching 40% opacity.
                    if (mode == 0)
                    {
                        SENoiseDot.paint.Alpha = (int)(255 * lifeTime * 0.4f);
                        SENoiseDot.paint.SetStyle(Paint.Style.Stroke);

                        var r = System.Math.Max(0, this.radius * factor);
                        g.DrawOval(-(float)r, -(float)r, (float)r, (float)r, SENoiseDot.paint);
                    }
                    else if (mode == 1)
                    {
                        // Echo rings start staggered by 0.6/Echo. With an Echo of 0, d is infinite
                        // and the loop does not run.
                        var d = 0.6f / this.model.Echo;

                        for (int i = 0; i < this.model.Echo; i++)
                        {
                            // Each ring's local time is rescaled so that every ring finishes at
                            // lifeTime 1. For example, with Echo 3 the ring i=2 starts at 0.4, and
                            // at lifeTime 0.7 it is at (0.7 − 0.4) / 0.6 = 0.5.
                            var lt = (lifeTime - d * i) / (1 - d * i);

                            if (lt >= 0f)
                            {
                                var alpha = 1 - lt;
                                alpha *= alpha;

                                // The radius grows from the dot's radius toward EndRadius × factor
                                // × Factor, while opacity falls as (1 − lt)² × 0.8.
                                var r = (1 - lt) * this.radius + lt * this.model.EndRadius * factor * this.model.Factor;

                                var factor2 = 1;

                                SENoiseDot.paint.SetStyle(Paint.Style.Stroke);
                                SENoiseDot.paint.Alpha = (int)(255 * (alpha * 0.8f * factor2));
                                SENoiseDot.paint.StrokeWidth = factor2 * this.model.Factor;

                                r = System.Math.Max(0, r);

                                g.DrawOval(-(float)r, -(float)r, (float)r, (float)r, SENoiseDot.paint);
                            }
                        }
                    }

                    {
                        // The core disc is drawn in every mode. Only the fade-in starts it
                        // smaller, by 20% of the model radius, growing to full size; in modes 1
                        // and 2 extra is 0, so the later additions change nothing.
                        var extra = (mode == 0) ? (0.2 * this.model.Radius) * (1 - lifeTime) : 0;

                        var r = this.radius - extra;

                        if (mode == 0)
                        {
                            r += 0;
                        }
                        else if (mode == 2)
                        {
                            r += extra * (1 - lifeTime);
                        }
                        else
                        {
                            r += extra * System.Math.Min(3 * lifeTime, 1);
                        }

                        // This local radius hides the field, and it includes the alive factor.
                        var radius = (float)(System.Math.Max(0, r * factor));

                        // 60% opacity, plus up to 20% more during fade-in. For example, mode 0 at
                        // lifeTime 0.5 gives 255 × 0.7 = 178.
                        SENoiseDot.paint.Alpha = (int)(255 * (0.6f + (mode == 0 ? 0.2f * lifeTime : 0f)));
                        SENoiseDot.paint.SetStyle(Paint.Style.Fill);
                        g.DrawOval(-radius, -radius, radius, radius, SENoiseDot.paint);
                    }
                }
            }
            finally
            {
                g.Restore();
            }
        }
    }
}
