using System;
using System.Collections.Generic;
using SharpDX;

namespace LanlaVan
{
    /// <summary>
    /// Plays one sheet's animations from a FenteviaMotion: each part is a quad whose corners are
    /// interpolated between the two keys around the current time.
    /// </summary>
    public class FenteviaPlayer
    {
        // One frame's time in seconds; Present paces the loop at 60 Hz.
        private const float frame_time = 1.0f / 60.0f;

        public float play_speed = 1.0f;
        public Vector2 position;
        public bool flip;

        private string sheet;
        private FenteviaMotion motion;
        private SpriteBatchDistort batch;
        private int current;
        private float time;
        private Vector2[] corners = new Vector2[0];
        private Vector2[] quad = new Vector2[4];

        public FenteviaPlayer(string sheetName, Vector2 pos, FenteviaMotion fenteviaMotion, SpriteBatchDistort distortBatch)
        {
            sheet = sheetName;
            position = pos;
            motion = fenteviaMotion;
            batch = distortBatch;
        }

        /// <summary>
        /// The index in motion.anim of this sheet's animation of that name, or 0 when there is none.
        /// </summary>
        public int GetIndex(string name)
        {
            int index = motion.anim.FindIndex(a => a.sheet == sheet && a.name == name);
            if (index >= 0)
                return index;

            this.Report("Animation not found: {0} of {1}", name, sheet);
            return 0;
        }

        /// <summary>
        /// Starts the animation at its first key.
        /// </summary>
        public void SetAnimation(string name, bool flip)
        {
            current = GetIndex(name);
            this.flip = flip;
            time = motion.anim[current].keys[0].time;
            Interpolate();
        }

        /// <summary>
        /// Advances one frame's time times play_speed and default_speed. A looping animation wraps
        /// to its first key; one that does not loop holds its last.
        /// </summary>
        public void Update()
        {
            FenteviaAnimation animation = motion.anim[current];
            float start = animation.keys[0].time;
            float end = animation.keys[animation.keys.Count - 1].time;

            time += frame_time * play_speed * animation.default_speed;
            if (time > end)
                time = (animation.loop && end > start) ? start + (time - start) % (end - start) : end;
            Interpolate();
        }

        private void Interpolate()
        {
            List<FenteviaKey> keys = motion.anim[current].keys;
            int k = 0;
            while (k < keys.Count - 1 && keys[k + 1].time < time)
                k++;
            FenteviaKey from = keys[k];
            FenteviaKey to = keys[Math.Min(k + 1, keys.Count - 1)];
            float amount = (to.time > from.time) ? (time - from.time) / (to.time - from.time) : 0.0f;

            if (corners.Length != from.corners.Length)
                corners = new Vector2[from.corners.Length];
            for (int i = 0; i < corners.Length; i++)
                corners[i] = Vector2.Lerp(from.corners[i], to.corners[i], amount);
        }

        /// <summary>
        /// Draws each part at position, with the animation's default_offset added; flip mirrors the
        /// corners about position. Call between the batch's Begin and End.
        /// </summary>
        public void Draw(Color color)
        {
            Vector2 offset = motion.anim[current].default_offset;
            for (int part = 0; part < corners.Length / 4; part++)
            {
                for (int i = 0; i < 4; i++)
                {
                    quad[i] = corners[part * 4 + i] + offset;
                    if (flip)
                        quad[i].X = -quad[i].X;
                }
                batch.DrawTransformedVertices(motion.parts[part], position, quad[0], quad[1], quad[2], quad[3], color);
            }
        }
    }
}
