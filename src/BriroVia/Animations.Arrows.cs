/*
 * Per-frame handlers on the partial Animations class, each taking an ObjectView and updating its
 * children, position, scale, layer, image or stored values from its Object's state. Most arrow
 * handlers share one pattern: hide the room's "HouseButton" view, pick a state from a device flag
 * and a platform setting, return early if that state is already set, and otherwise refresh the
 * image, recentre on Object.Center and schedule EnableNeedsLayout. Book_write builds its child
 * nodes on the first call and finds them again by index on later calls. Cot_mobile keeps its ramp
 * and angle in the object's named values between calls.
 */
namespace BriroVia
{
using System;

using CocosSharp;

using ExtensionMethods;
using App.Options;
using Assets;
using AnimationPlayback;
using Display;
using Drawing;
using Resources;
using Scene;
using Scheduling;
using Utilities;

internal partial class Animations
{
	#region Methods
	/// <summary>
	/// Handles "NoTurn", "InTurn" and a third state read through ResourceDecoder; any other
	/// position state hides every child view and returns.
	/// </summary>
	public static void Book_write( ObjectView book )
	{
		SceneNode page;
		float animationProgress;
		CCPoint pagePosition;

		if ( !MyExtensions.IsEqualToString( book.Object.Position_state, "NoTurn" )
			&& !MyExtensions.IsEqualToString( book.Object.Position_state, "InTurn" )
			&& !MyExtensions.IsEqualToString( book.Object.Position_state, ResourceDecoder.ReadResourceString( 21496 ) ) )
		{
			foreach ( var letterOfWord in book.GetSubviewList() )
			{
				letterOfWord.SetHidden( true );
			}
			return;
		}

		// The first call builds the chain book → holder → page, and later calls depend on that
		// order because they fetch the page as child 0 of child 0.
		if ( book.GetSubviewList().Count == 0 )
		{
			page = new PageFlipper( TextureSprite.FromTextureName( ResourceDecoder.ReadResourceString( 21516 ) ) );

			var holder = new SceneNode( page.GetDisplayRect() );
			holder.SetLogicalPosition( new CCPoint( book.Object.Width / 2f, book.Object.Height / 2f ) );
			book.AddSubview( holder );
			holder.AddSubview( page );

			var size = TextureSprite.FromTextureName( "Write" );
			var clipper = new SpriteNode();
			clipper.SetFrame( CGRect.Make( 0f, 0f, size.GetContentSize().Width, size.GetContentSize().Height ) );
			clipper.SetContent( size.GetSprite() );

			// Links a node to the holder's layout controller; the node shows the "Write" texture
			// and is sized to that texture's content.
			holder.layoutController.SetLinkedNode( clipper );
		}
		else
		{
			page = book.GetSubviewList()[ 0 ].GetSubviewList()[ 0 ];
		}

		animationProgress = book.Object.Value( "AnimationProgress" );
		// Hides the holder, and so the page, while progress is exactly zero.
		page.GetParentNode().SetHidden( animationProgress == 0 );

		// Maps progress to a slide fraction. With progress 0 the fraction is 0.4 and offsetX is
		// -0.6 × Width; with 96 it is 1.0 and offsetX is 0, so the page is centred; with 160 it is
		// 1.4 and offsetX is +0.4 × Width.
		animationProgress = animationProgress / 160 + 0.4f;
		float offsetX = -( 1 - animationProgress ) * book.Object.Width;

		if ( MyExtensions.IsEqualToString( book.Object.Position_state, "InTurn" ) )
		{
			// Under "InTurn" the page slides in from the opposite side.
			offsetX = -offsetX;
		}

		pagePosition = new CCPoint( book.Object.Width / 2f + offsetX, book.Object.Height / 2f );

		// Positions are rewritten only when they change; the holder moves by +offsetX and the page
		// is placed with the opposite offset inside the holder.
		if ( !pagePosition.Equals( page.GetParentNode().GetLogicalPosition() ) )
		{
			page.GetParentNode().SetLogicalPosition( pagePosition );
			page.SetLogicalPosition( new CCPoint( book.Object.Width / 2f - offsetX, book.Object.Height / 2f ) );
		}

		if ( page.IsHidden() )
		{
			page.SetHidden( false );
		}

		// Both nodes are mirrored horizontally for the two turning states, and scale is reset to 1
		// otherwise so an earlier flip does not persist. The 52° rotation set for the resource
		// state is never reset in this method.
		if ( MyExtensions.IsEqualToString( book.Object.Position_state, "InTurn" )
			|| MyExtensions.IsEqualToString( book.Object.Position_state, ResourceDecoder.ReadResourceString( 21496 ) ) )
		{
			( ( CCNode )page.GetParentNode() ).ScaleX = -1;
			( ( CCNode )page ).ScaleX = -1;

			if ( MyExtensions.IsEqualToString( book.Object.Position_state, ResourceDecoder.ReadResourceString( 21496 ) ) )
			{
				book.SetRotationDegrees( 52f );
			}
		}
		else
		{
			( ( CCNode )page.GetParentNode() ).ScaleX = 1;
			( ( CCNode )page ).ScaleX = 1;
		}
	}

	/// <summary>
	/// Pairs the ad view with the room's "BackSideOfAd_button" view, runs the holder's sequence for
	/// 0.3 seconds and then calls OnFinished.
	/// </summary>
	public static void Hide_advert( ObjectView ad )
	{
		var advert = new AdvertHolder();
		advert.secondView = ad;
		advert.firstView = advert.secondView.RoomView.FindViewByName( "BackSideOfAd_button" );

		SceneNode.RunAnimationWithCallback( 0.3, //  seconds
			advert.RunSequence,
			advert.OnFinished );
	}

	public static void Arrow_to_house( ObjectView arrow )
	{
		var house = arrow.RoomView.FindViewByName( "HouseButton" );

		if ( house != null )
		{
			house.SetHidden( true );
		}

		// GetFlag returns the default when the flag is absent, so a missing flag counts as a first
		// visit here.
		if ( DeviceReport.GetFlag( "IsFirstTimeToHouse", true ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "NoTurn" ) )
			{
				return;
			}

			arrow.Object.State = "NoTurn";

			// In layout mode 3 a first visit also disables the level; the other branch enables it
			// again.
			if ( arrow.Object.Room.GetLayoutMode() == 3 )
			{
				arrow.RoomView.Level.SetIsEnabled( false );
			}
		}
		else
		{
			arrow.RoomView.Level.SetIsEnabled( true );

			if ( !DeviceReport.GetFlag( "IsFirstTimeToHouse", false ) )
			{
				if ( MyExtensions.IsEqualToString( arrow.Object.State, "Active" ) )
				{
					return;
				}
				arrow.Object.State = "Active";
			}
			else if ( PlatformHelper.GetBoolSetting( ResourceDecoder.ReadResourceString( 6342 ) ) )
			{
				if ( MyExtensions.IsEqualToString( arrow.Object.State, "Idle" ) )
				{
					return;
				}
				arrow.Object.State = "Idle";
			}
			else
			{
				arrow.RemoveFromSuperview();
				return;
			}
		}

		// Runs only after the state has actually changed, so repeated calls with the same state do
		// no work.
		arrow.UpdateImage();
		arrow.SetLogicalPosition( arrow.Object.Center );
		new DelayedInvoker<ObjectView>( arrow.EnableNeedsLayout, 0.2f );
	}

	public static void Arrow_to_street_mall( ObjectView arrow )
	{
		// Keeps X and pins Y to 800.
		arrow.SetLogicalPosition( new CCPoint( arrow.GetLogicalPosition().X, 800 ) );
	}

	public static void Arrow_to_street( ObjectView arrow )
	{
		// Acts only when the arrow is above the level's MaxZ; Y is then clamped to MaxZ.
		if ( arrow.RoomView.Level.MaxZ() >= arrow.GetLogicalPosition().Y )
		{
			return;
		}

		var scene = arrow.RoomView.Level;
		arrow.SetLogicalPosition( new CCPoint( arrow.GetLogicalPosition().X, ( float )scene.MaxZ() ) );

		arrow.Object.Depth = arrow.GetLogicalPosition().Y;
		// The cast applies to Depth before the multiplication. For example, a depth of 3.5 gives a
		// layer index of 3 × 200 = 600.
		arrow.layoutController.SetLayerIndex( ( int )arrow.Object.Depth * 200 );
	}

	/// <summary>
	/// Uses the same state selection as Arrow_to_house, keyed on "IsFirstTimeToNewlyStores", and
	/// never changes the level's enabled state.
	/// </summary>
	public static void Arrow_to_stores( ObjectView arrow )
	{
		var newly = arrow.RoomView.FindViewByName( "HouseButton" );

		if ( newly != null )
		{
			newly.SetHidden( true );
		}

		if ( DeviceReport.GetFlag( "IsFirstTimeToNewlyStores", true ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "NoTurn" ) )
			{
				return;
			}
			arrow.Object.State = "NoTurn";
		}
		else if ( !DeviceReport.GetFlag( "IsFirstTimeToNewlyStores", false ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Active" ) )
			{
				return;
			}
			arrow.Object.State = "Active";
		}
		else if ( PlatformHelper.GetBoolSetting( ResourceDecoder.ReadResourceString( 6342 ) ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Idle" ) )
			{
				return;
			}
			arrow.Object.State = "Idle";
		}
		else
		{
			arrow.RemoveFromSuperview();
			return;
		}

		arrow.UpdateImage();
		arrow.SetLogicalPosition( arrow.Object.Center );
		new DelayedInvoker<ObjectView>( arrow.EnableNeedsLayout, 0.2f );
	}

	/// <summary>
	/// Uses the same state selection keyed on "IsFirstTimeToSchoolButton".
	/// </summary>
	public static void Arrow_to_school( ObjectView arrow )
	{
		var school = arrow.RoomView.FindViewByName( "HouseButton" );

		if ( school != null )
		{
			school.SetHidden( true );
		}

		if ( DeviceReport.GetFlag( "IsFirstTimeToSchoolButton", true ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "NoTurn" ) )
			{
				return;
			}
			arrow.Object.State = "NoTurn";
		}
		else if ( !DeviceReport.GetFlag( "IsFirstTimeToSchoolButton", false ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Active" ) )
			{
				return;
			}
			arrow.Object.State = "Active";
		}
		else if ( PlatformHelper.GetBoolSetting( ResourceDecoder.ReadResourceString( 6342 ) ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Idle" ) )
			{
				return;
			}
			arrow.Object.State = "Idle";
		}
		else
		{
			arrow.RemoveFromSuperview();
			return;
		}

		arrow.UpdateImage();
		arrow.SetLogicalPosition( arrow.Object.Center );
		new DelayedInvoker<ObjectView>( arrow.EnableNeedsLayout, 0.2f );
	}

	/// <summary>
	/// Uses the same state selection keyed on "IsFirstTimeToHospital".
	/// </summary>
	public static void Arrow_to_hospital( ObjectView arrow )
	{
		var hospital = arrow.RoomView.FindViewByName( "HouseButton" );

		if ( hospital != null )
		{
			hospital.SetHidden( true );
		}

		if ( DeviceReport.GetFlag( "IsFirstTimeToHospital", true ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "NoTurn" ) )
			{
				return;
			}
			arrow.Object.State = "NoTurn";
		}
		else if ( !DeviceReport.GetFlag( "IsFirstTimeToHospital", false ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Active" ) )
			{
				return;
			}
			arrow.Object.State = "Active";
		}
		else if ( PlatformHelper.GetBoolSetting( ResourceDecoder.ReadResourceString( 6342 ) ) )
		{
			if ( MyExtensions.IsEqualToString( arrow.Object.State, "Idle" ) )
			{
				return;
			}
			arrow.Object.State = "Idle";
		}
		else
		{
			arrow.RemoveFromSuperview();
			return;
		}

		arrow.UpdateImage();
		arrow.SetLogicalPosition( arrow.Object.Center );
		new DelayedInvoker<ObjectView>( arrow.EnableNeedsLayout, 0.2f );
	}

	/// <summary>
	/// Always sets "Active" without an early return, so the image refresh and layout scheduling
	/// happen on every call.
	/// </summary>
	public static void Arrow_to_mall( ObjectView arrow )
	{
		var mall = arrow.RoomView.FindViewByName( "HouseButton" );

		if ( mall != null )
		{
			mall.SetHidden( true );
		}

		arrow.Object.State = "Active";
		arrow.UpdateImage();
		arrow.SetLogicalPosition( arrow.Object.Center );

		new DelayedInvoker<ObjectView>( arrow.EnableNeedsLayout, 0.2f );
	}

	public static void Cot_mobile( ObjectView carousel )
	{
		// "Rotation" holds the angle in degrees and "Animate" holds a 0–114 ramp; both persist on
		// the object between calls.
		double speed = carousel.Object.Value( "Rotation" );

		double animate = carousel.Object.Value( "Animate" );
		// While "Rotate" is set the ramp rises by one per call up to 114; otherwise it falls by
		// one per call down to 0.
		if ( carousel.Object.Bool( "Rotate" ) )
		{
			if ( animate < 114 )
			{
				animate++;
			}
		}
		else if ( animate > 0 )
		{
			animate--;
		}

		carousel.Object.ValueValue( "Animate", animate );

		// The step is scaled by the frame delta against a 0.02 reference. For example, with
		// animate 100 and a delta of 0.02 the angle drops 1°; with animate 114 and a delta of 0.04
		// it drops 2.28°.
		speed -= animate / 100d * AnimationPlayer.ComputeFrameDelta() / 0.02;

		// A negative angle is wrapped by adding 360 once. For example, -1.5 becomes 358.5.
		if ( speed < 0 )
		{
			speed += 360;
		}

		carousel.Object.ValueValue( "Rotation", speed );
	}

	#endregion
}
}
