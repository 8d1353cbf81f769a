/*!
\file ZigZag.cs
*/
using Microsoft.Xna.Framework;

namespace SmackPack.RockEngine
{
  /*!
  \brief ZigZag class

  The class for zig zag actors.  
*/
  class ZigZag : Actor
  {
    /// <summary>
    /// The two forces alternate; phase selects forceValue1 when true.
    /// </summary>
    private Point2 forceValue1, forceValue2;
    private bool phase;
    private bool energetic;

    /*!
      \brief Constructor.
    */
    public ZigZag ( Shape shape, Point2 forceValue1, Point2 forceValue2 )
      : base ( shape, false )
    {
      this.forceValue1 = forceValue1;
      this.forceValue2 = forceValue2;
      this.phase = true;
      // Starting energetic lets the first contact with another shape switch the phase.
      this.energetic = true;
    }

    /*!
      \brief Pushes the actor with the force of the current phase.
    */
    public override void Step ( bool lowFrequentAlso )
    {
      Point2 forceValue = ( phase ? forceValue1 : forceValue2 );
      Block block = shape.blocks[0];
      Force force = new Force ( this, block, forceValue );
      block.arena.forces.Add ( force );

      if ( null != block.positionPrev )
      {
        // Energetic only when the block's position equals its previous recorded position.
        energetic = ( block.position.ToPoint() == block.positionPrev.ToPoint() );
      }
    }

    /// <summary>
    /// Pushes within the actor's own shape always succeed. Against another shape, the first push
    /// while energetic flips the phase and is allowed; later ones are refused until Step finds the
    /// block energetic again.
    /// </summary>
    public override bool OnPush ( Force force, Block block )
    {
      bool valid = true;
      if ( shape != block.shape )
      {
        if ( energetic )
        {
          phase = !phase;
          energetic = false;
        }
        else
        {
          valid = false;
        }
      }
      return valid;
    }
  }
}
