// Stand-in for Xamarin.Mac (macOS host): CoreAnimation layers and animations. Layers keep their
// properties and sublayers; nothing is drawn or animated.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace CoreAnimation
{
    [Flags]
    public enum CACornerMask : ulong
    {
        MinXMinYCorner = 1,
        MaxXMinYCorner = 2,
        MinXMaxYCorner = 4,
        MaxXMaxYCorner = 8,
    }

    public class CALayer : NSObject
    {
        readonly List<CALayer> sublayers = new List<CALayer>();
        readonly Dictionary<string, CAAnimation> animations = new Dictionary<string, CAAnimation>();

        public CALayer() { }
        public CALayer(IntPtr handle) : base(handle) { }

        public static CALayer Create() => new CALayer();

        public virtual CGRect Frame { get; set; }
        public CGRect Bounds { get => new CGRect(CGPoint.Empty, Frame.Size); set => Frame = new CGRect(Frame.Location, value.Size); }
        /// <summary>
        /// Position is the midpoint of Frame here, and AnchorPoint is ignored; in Core Animation,
        /// position is stored and the frame follows from it, the bounds and the anchor point.
        /// </summary>
        public CGPoint Position { get => new CGPoint(Frame.GetMidX(), Frame.GetMidY()); set => Frame = new CGRect(value.X - Frame.Width / 2, value.Y - Frame.Height / 2, Frame.Width, Frame.Height); }
        public CGPoint AnchorPoint { get; set; } = new CGPoint(0.5, 0.5);
        public string Name { get; set; }
        public CGColor BackgroundColor { get; set; }
        public CGColor BorderColor { get; set; }
        public nfloat BorderWidth { get; set; }
        public nfloat CornerRadius { get; set; }
        public CACornerMask MaskedCorners { get; set; } = CACornerMask.MinXMinYCorner | CACornerMask.MaxXMinYCorner | CACornerMask.MinXMaxYCorner | CACornerMask.MaxXMaxYCorner;
        public bool MasksToBounds { get; set; }
        public CALayer Mask { get; set; }
        public float Opacity { get; set; } = 1;
        public bool Hidden { get; set; }
        public nfloat ZPosition { get; set; }
        public CGColor ShadowColor { get; set; }
        public CGSize ShadowOffset { get; set; } = new CGSize(0, -3);
        public float ShadowOpacity { get; set; }
        public nfloat ShadowRadius { get; set; } = 3;
        public CGPath ShadowPath { get; set; }
        public bool ShouldRasterize { get; set; }
        public nfloat RasterizationScale { get; set; } = 1;
        public bool NeedsDisplayOnBoundsChange { get; set; }
        public nfloat ContentsScale { get; set; } = 1;
        public NSObject Contents { get; set; }
        public CALayer SuperLayer { get; private set; }
        public CALayer[] Sublayers
        {
            get => sublayers.Count == 0 ? null : sublayers.ToArray();
            set
            {
                foreach (var l in sublayers.ToArray()) l.RemoveFromSuperLayer();
                if (value != null) foreach (var l in value) AddSublayer(l);
            }
        }

        public void AddSublayer(CALayer layer) => InsertSublayer(layer, sublayers.Count);

        public void InsertSublayer(CALayer layer, int index)
        {
            if (layer == null) return;
            layer.RemoveFromSuperLayer();
            sublayers.Insert(Math.Clamp(index, 0, sublayers.Count), layer);
            layer.SuperLayer = this;
        }

        public void InsertSublayerBelow(CALayer layer, CALayer sibling)
        {
            var i = sibling == null ? 0 : sublayers.IndexOf(sibling);
            InsertSublayer(layer, i < 0 ? 0 : i);
        }

        public void InsertSublayerAbove(CALayer layer, CALayer sibling)
        {
            if (layer == null) return;
            layer.RemoveFromSuperLayer();
            var i = sibling == null ? -1 : sublayers.IndexOf(sibling);
            InsertSublayer(layer, i < 0 ? sublayers.Count : i + 1);
        }

        /// <summary>Puts the new layer where the old one was; when the old one is not a sublayer, nothing changes.</summary>
        public void ReplaceSublayer(CALayer oldLayer, CALayer newLayer)
        {
            var i = oldLayer == null ? -1 : sublayers.IndexOf(oldLayer);
            if (i < 0) return;
            oldLayer.RemoveFromSuperLayer();
            InsertSublayer(newLayer, i);
        }

        public void RemoveFromSuperLayer()
        {
            SuperLayer?.sublayers.Remove(this);
            SuperLayer = null;
        }

        /// <summary>
        /// A null key gets a generated one in this stub, so the animation shows in AnimationKeys;
        /// Core Animation adds it under no key, and it is not listed.
        /// </summary>
        public void AddAnimation(CAAnimation animation, string key) => animations[key ?? Guid.NewGuid().ToString()] = animation;
        public void RemoveAnimation(string key) => animations.Remove(key);
        public void RemoveAllAnimations() => animations.Clear();
        public CAAnimation AnimationForKey(string key) => animations.TryGetValue(key, out var a) ? a : null;
        public string[] AnimationKeys => animations.Keys.ToArray();

        public void SetNeedsDisplay() { }
        public void SetNeedsLayout() { }
        public void DisplayIfNeeded() { }
        public virtual void LayoutSublayers() { }
    }

    public class CAShapeLayer : CALayer
    {
        public CGPath Path { get; set; }
        public CGColor FillColor { get; set; }
        public CGColor StrokeColor { get; set; }
        public nfloat LineWidth { get; set; } = 1;
        public NSNumber[] LineDashPattern { get; set; }
    }

    public class CAGradientLayer : CALayer
    {
        public CGColor[] Colors { get; set; }
        public NSNumber[] Locations { get; set; }
        public CGPoint StartPoint { get; set; } = new CGPoint(0.5, 0);
        public CGPoint EndPoint { get; set; } = new CGPoint(0.5, 1);
    }

    public class CAAnimation : NSObject
    {
        public double Duration { get; set; }
        public bool RemovedOnCompletion { get; set; } = true;
        public float RepeatCount { get; set; }
        public bool AutoReverses { get; set; }
        public double BeginTime { get; set; }
        public string FillMode { get; set; }
    }

    public class CAPropertyAnimation : CAAnimation
    {
        public string KeyPath { get; set; }
        public static CAPropertyAnimation FromKeyPath(string path) => new CABasicAnimation { KeyPath = path };
    }

    public class CABasicAnimation : CAPropertyAnimation
    {
        public NSObject From { get; set; }
        public NSObject To { get; set; }
        public NSObject By { get; set; }
        public static new CABasicAnimation FromKeyPath(string path) => new CABasicAnimation { KeyPath = path };
    }

    public class CATransaction
    {
        public static void Begin() { }
        public static void Commit() { }
        public static double AnimationDuration { get; set; }
        public static bool DisableActions { get; set; }
    }
}
