using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace MideTec
{
    /// <summary>
    /// Animates tree node icons: a registered node cycles through its images while started and
    /// shows its resting image while stopped. Update is called from the UI thread by the main
    /// window's timer and advances every running animation whose period has passed.
    /// </summary>
    public class AniManager
    {
        private class Animation
        {
            public TreeView View;
            public int PeriodMs;
            public int[] Images;
            public int Frame;
            public int StaticImage;
            public bool Running;
            public DateTime NextFrame;
        }

        private readonly Dictionary<TreeNode, Animation> _animations = new Dictionary<TreeNode, Animation>();

        public void Add(TreeNode tn, TreeView tv, int periodMs, int[] images)
        {
            lock (_animations)
                _animations[tn] = new Animation { View = tv, PeriodMs = periodMs, Images = images, StaticImage = tn.ImageIndex };
        }

        public void Remove(TreeNode tn)
        {
            lock (_animations)
                _animations.Remove(tn);
        }

        public void Start(TreeNode tn)
        {
            Animation a = Get(tn);
            if (a != null && !a.Running)
            {
                a.Running = true;
                a.Frame = 0;
                a.NextFrame = DateTime.Now;
            }
        }

        public void Stop(TreeNode tn)
        {
            Animation a = Get(tn);
            if (a != null)
            {
                a.Running = false;
                SetImage(tn, a.StaticImage);
            }
        }

        /// <summary>Sets the image a node shows while its animation is stopped.</summary>
        public void ChangeStatic(TreeNode tn, int image)
        {
            Animation a = Get(tn);
            if (a != null)
            {
                a.StaticImage = image;
                if (!a.Running)
                    SetImage(tn, image);
            }
        }

        public void Update()
        {
            DateTime now = DateTime.Now;
            List<KeyValuePair<TreeNode, Animation>> due;
            lock (_animations)
                due = new List<KeyValuePair<TreeNode, Animation>>(_animations);
            foreach (var kv in due)
            {
                Animation a = kv.Value;
                if (!a.Running || now < a.NextFrame)
                    continue;
                SetImage(kv.Key, a.Images[a.Frame]);
                a.Frame = (a.Frame + 1) % a.Images.Length;
                a.NextFrame = now.AddMilliseconds(a.PeriodMs);
            }
        }

        private Animation Get(TreeNode tn)
        {
            Animation a;
            lock (_animations)
                _animations.TryGetValue(tn, out a);
            return a;
        }

        private static void SetImage(TreeNode tn, int image)
        {
            tn.ImageIndex = image;
            tn.SelectedImageIndex = image;
        }
    }
}
