using CocosSharp;

namespace Scene {
    internal partial class SceneNode {
        // The inverse of ConvertToNodeSpace: a point of the parent's space in this node's space.
        public CCPoint ConvertFromNodeSpace(CCPoint point) {
            point.X = point.X - GetSceneParent().contentRect.size.Width * GetSceneParent().AnchorPoint.X;
            point.Y = point.Y - GetSceneParent().contentRect.size.Height * GetSceneParent().AnchorPoint.Y;
            CocosSharp.CCAffineTransform transform = AffineLocalTransform;
            float x = point.X - transform.Tx;
            float y = point.Y - transform.Ty;
            float determinant = transform.A * transform.D - transform.B * transform.C;
            point.X = (transform.D * x - transform.C * y) / determinant;
            point.Y = (transform.A * y - transform.B * x) / determinant;
            point.X = point.X + GetContentRect().size.Width * AnchorPoint.X;
            point.Y = point.Y + GetContentRect().size.Height * AnchorPoint.Y;
            return point;
        }
    }
}
