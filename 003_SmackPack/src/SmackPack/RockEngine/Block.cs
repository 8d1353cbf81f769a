/*
 * Models one cell of a shape on an arena grid and the rules for moving it. A block keeps its
 * current position and its two previous positions. Its stickiness is packed from its colour. Its
 * per-step state (forces, direction, done) is reset by Clear. Set moves the block into a cell or
 * hands it to an eater there. PropagateTo decides whether a push carries over to a neighbouring
 * block.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using SmackPack.Animation;

namespace SmackPack.RockEngine
{
  class Block
  {
    public static int actionCount = 0; 
    public Arena arena;
    public Shape shape;
    public Point2 position, positionPrev, positionPrevPrev;
    public Color color;
    public bool rigidH, rigidV;     // can only be moved horizontally or vertically
    /// <summary>
    /// Black gives stickyValue 0, so black blocks, like those from the angle constructor, never
    /// stick to others by colour.
    /// </summary>
    const int ignoreStickyValue = 0;  // sticky value that sticks to nothing
    public int sticky;              // which kind of blocks is this attached to
    public bool eater;              // does it eat this?
    public bool eatable;            // is it twisted and enlongated when going through a hole that is too small?
    public bool falling;            // is falling
    public bool sidekick;           // moved on sideways
    public bool creator;
    public float rotation;
    public Point2 direction = new Point2();
    public bool selector;
    public bool selected;
    public String text;
    public String url;
    public Emoticon emoticon;
    public int actionID;
    public List<Force> forces = new List<Force>();
    public bool done = false;

    public static void ActionInit()
    {
      ++actionCount;
    }

    public static int stickyValue ( Color color )
    {
      // Packs RGB into one 24-bit number, so two blocks share a value only when their colours
      // match exactly; R=1, G=2, B=3 gives 256*258+3 = 66051.
      return 256*( 256*color.R + color.G ) + color.B;
    }

    public Block ( Arena arena, Shape shape, Point2 position, Color color )
      : this ( arena, shape, position, color, false, false, stickyValue ( color ) ) { }

    /// <summary>
    /// Falling, sidekick and the forces start cleared. Creator, rotation, emoticon and actionID are
    /// not copied and keep their defaults.
    /// </summary>
    public Block ( Block block )
      : this ( block.arena, block.shape, block.position, block.color, block.rigidH, block.rigidV, block.sticky )
    {
      eater      = block.eater;
      eatable    = block.eatable;
      selector   = block.selector;
      selected   = block.selected;
      text       = block.text;
      url        = block.url;
    }

    public Block ( Arena arena, Shape shape, Point2 position, Color color, bool rigidH, bool rigidV, int sticky )
    {
      this.arena    = arena;
      this.shape    = shape;
      this.position = new Point2 ( position );
      this.color    = color;
      this.rigidH   = rigidH;
      this.rigidV   = rigidV;
      this.sticky   = sticky;
      this.eater    = false;
      this.eatable  = false;
      this.falling  = false;
      this.selector = false;
      this.selected = false;
      this.text     = null;
      this.url      = null;
      this.sidekick = false;
      Clear();
    }

    public Block ( Arena arena, Shape shape, Point2 position, double angle )
      : this ( arena, shape, position, Color.Purple )
    {
      // The colour constructor runs first, and this replaces its colour-based stickiness with 0.
      this.sticky  = ignoreStickyValue;
      this.eatable = true;
      this.rotation = (float) angle;
    }

    public void Clear()
    {
      forces.Clear();
      direction = new Point2();
      done = false;
    }

    public void Set ( Point2 newPosition )
    {
      bool setHere = true;
      Block targetBlock = arena.GetBlock ( newPosition, false );
      // An eater in the target cell takes this block instead of letting it move: position and done
      // stay as they were.
      if ( null != targetBlock
        && targetBlock.eater )
      {
        setHere = false;
        if ( null != targetBlock.shape.actor )
        {
          targetBlock.shape.actor.Eat ( this );
        }
      }
      if ( setHere )
      {
        // The history shifts only once a previous position exists, so positionPrevPrev stays null
        // until the second move.
        if ( null != positionPrev )
        {
          positionPrevPrev = new Point2 ( positionPrev );
        }
        positionPrev    = new Point2 ( position );
        arena.SetBlock ( newPosition, this, false );
        position = newPosition;
        done     = true;
      }
    }

    public Block PropagateTo ( Point2 direction, Point2 delta )
    {
      Point2 position = this.position + delta;
      Block target = arena.GetBlock ( position );

      if ( null != target )
      {
        // A neighbour is pushed along when it has this block's nonzero stickiness or lies in the
        // push direction. For direction (1,0), the cell at delta (1,0) is always taken; the cell
        // at (0,1) is taken only when sticky matches.
        if ( ( ignoreStickyValue != sticky
            && target.sticky == sticky )
          || direction.Aligned ( delta ) )
        {
          // Even when those conditions hold, an eater and an eatable block never pass a push to
          // each other.
          if ( ( eater   && target.eatable )
            || ( eatable && target.eater   ) )
          {                       // not propagated
            target = null;
          }
        }
        else
        {                         // not propagated
          target = null;
        }
      }

      return target;
    }
  }
}
