using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SharpDX;
using SharpDX.Direct3D11;

namespace LanlaVan
{
    /// <summary>
    /// One keyframe: the four corners of every part, in part order, as offsets from the
    /// character's position.
    /// </summary>
    public class FenteviaKey
    {
        public float time;
        public Vector2[] corners;
    }

    /// <summary>
    /// A named animation of one sheet, its keys in time order (seconds).
    /// </summary>
    public class FenteviaAnimation
    {
        public string sheet;
        public string name;
        public bool loop;
        public List<FenteviaKey> keys = new List<FenteviaKey>();
        public Vector2 default_offset;
        public float default_speed = 1.0f;
    }

    /// <summary>
    /// The character's parts (source rectangles on the sheet), its animations and the sheet
    /// texture, which FenteviaPlayer plays and draws.
    /// </summary>
    public class FenteviaMotion
    {
        public SpriteBatchDistort batch;
        public TextureM tex;
        public List<Rectangle> parts = new List<Rectangle>();
        public List<FenteviaAnimation> anim = new List<FenteviaAnimation>();
        private Device dev;

        public FenteviaMotion(Device device, SpriteBatchDistort distortBatch)
        {
            dev = device;
            batch = distortBatch;
        }

        /// <summary>
        /// The data is laid out for 1024x768, so rescale grows and shrinks with the screen against
        /// that size.
        /// </summary>
        public void Adjust_Scale_For_ScreenResolution(ref Vector2 rescale, int width, int height)
        {
            rescale.X *= width / 1024.0f;
            rescale.Y *= height / 768.0f;
        }

        /// <summary>
        /// Reads name.txt, whose format its top lines describe, scaling the corners by rescale.
        /// loadTexture loads the sheet name.dds into tex; append keeps the parts and animations of
        /// an earlier load, where false replaces them.
        /// </summary>
        public void Load_TXT(string name, Vector2 rescale, bool loadTexture, bool append)
        {
            if (loadTexture)
            {
                tex = new TextureM();
                tex.LoadTexture(dev, name + ".dds");
            }
            if (!append)
            {
                parts.Clear();
                anim.Clear();
            }

            Dictionary<string, int> partIndex = new Dictionary<string, int>();
            FenteviaAnimation animation = null;
            FenteviaKey key = null;
            foreach (string line in File.ReadAllLines(name + ".txt"))
            {
                string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || words[0].StartsWith("#"))
                    continue;

                switch (words[0])
                {
                    case "part":
                        partIndex[words[1]] = parts.Count;
                        parts.Add(new Rectangle(int.Parse(words[2]), int.Parse(words[3]), int.Parse(words[4]), int.Parse(words[5])));
                        break;
                    case "anim":
                        animation = new FenteviaAnimation { sheet = words[1], name = words[2], loop = words[3] == "loop" };
                        anim.Add(animation);
                        break;
                    case "key":
                        key = new FenteviaKey { time = Number(words[1]), corners = new Vector2[parts.Count * 4] };
                        animation.keys.Add(key);
                        break;
                    default:
                        int first = partIndex[words[0]] * 4;
                        for (int c = 0; c < 4; c++)
                            key.corners[first + c] = new Vector2(Number(words[1 + c * 2]) * rescale.X, Number(words[2 + c * 2]) * rescale.Y);
                        break;
                }
            }
        }

        private static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
