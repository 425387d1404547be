/*
 * Draws a filled polygon through one child draw node that is created lazily and cleared before
 * each redraw. Its alpha is scaled by the node's displayed opacity.
 */
using CocosSharp;

namespace Shapes
{
	/// <summary>
	/// 多角形
	/// </summary>
	class PolygonNode : Scene.SceneNode
	{
		protected CCPoint[]	Points;
		protected int			VertexCount;
		protected CCColor4F	FillColor;

		/// <summary>
		/// The color's own alpha, kept apart so Redraw can scale it by opacity.
		/// </summary>
		private float fillAlpha;
		private CCDrawNode drawNode;

		public PolygonNode( BriroVia.CGRect area ) : base( area ) { }

		/// <summary>
		/// Redraws so that opacity changes reach the polygon's alpha.
		/// </summary>
		public override void UpdateColor() => Redraw();
		
		/// <summary>
		/// 各座標を設定
		/// </summary>
		public void SetPoints( CCPoint[] a )
		{
			VertexCount = a.Length;
			Points = new CCPoint[a.Length];
			for(int i=0; i < a.Length; i++ )
			{
				// Stores a copy with Y negated, so later edits to the caller's array don't change
				// the shape.
				Points[i] = new CCPoint( a[i].X, -a[i].Y );
			}
			Redraw();
		}

		/// <summary>
		/// 塗る色を設定
		/// </summary>
		public void SetFillColor( CCColor4F a )
		{
			if ( FillColor.Equals( a ) ) return;

			FillColor = a;
            fillAlpha = a.A;
            Redraw();
        }

		private void Redraw()
		{
        	// Nothing is drawn until SetPoints has run. A color set earlier is only stored.
        	if ( Points == null )return;
        	
        	var c = FillColor;
			// Example: fillAlpha 0.8 at opacity 128 gives about 0.40.
			c.A = fillAlpha * DisplayedOpacity / 255;

			if(drawNode == null)
			{
				drawNode = new CCDrawNode();
				AttachChild( drawNode );
			}
			drawNode.BlendFunc = CCBlendFunc.NonPremultiplied;

			drawNode.Clear();
			// Border width 0, with the border color matching the fill.
			drawNode.DrawPolygon( Points, VertexCount, c, 0, c );
		}
	}
}
