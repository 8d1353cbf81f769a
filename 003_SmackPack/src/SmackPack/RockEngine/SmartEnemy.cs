/*
 * Drives a one-block enemy that chases the arena's head position and turns into diamonds when
 * crushed. Step captures the block's previous position on every call but chooses a move only on
 * low-frequency calls. The move follows a path to the head or hugs an obstacle, and becomes a
 * force added to the arena. Complete kills the enemy when a falling block is behind it; after
 * that, both methods return at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using SmackPack.Animation;

namespace SmackPack.RockEngine
{
  class SmartEnemy : Actor
  {
    private Point2 positionPrev;
    private Point2 direction = new Point2 ( 1, 0 );
    private Point2 playerPosPrev;
    private List<Point> attackPath;
    private bool killed;

    public SmartEnemy ( Shape shape )
      : base ( shape, false )
    {
      foreach ( Block block in shape.blocks )
      {
        // Stickiness 0 means the enemy's blocks stick to nothing when pushes propagate.
        block.sticky = 0;
      }
    }

    public override void Step ( bool lowFrequentAlso )
    {
      if ( killed )
      {
        return;
      }

      Block block = shape.blocks[0];
      Arena arena = block.arena;
      if ( null == positionPrev && null != block.positionPrev )
      {
        positionPrev = new Point2 ( block.positionPrev );
      }

      if ( !lowFrequentAlso )
      {
        return;
      }

      Point2 arenaHeadPosition = new Point2 ( arena.HeadPosition() );
      Point2 position = block.position;

      // A cached previous position equal to the current one counts as a stalled move: the enemy
      // turns left and discards the path.
      if ( null != positionPrev
       && ( positionPrev.ToPoint() == position.ToPoint() ) )
      {
        direction = direction.RotateLeft();
        attackPath = null;
      }

      // occasionally compute new attack path
      if ( null == playerPosPrev
        || ( playerPosPrev.ToPoint() != arenaHeadPosition.ToPoint() )
        || null == attackPath )
      {
        // In game 2 on novice no new path is computed.
        if ( ! ( 2 == arena.gameNumber
              && arena.novice ) )
        {
          attackPath = arena.Path ( position.ToPoint(), arenaHeadPosition.ToPoint() );
        }
        if ( null != attackPath )
        {
          block.emoticon.EmotionSet (Emoticon.Emotion.angry );
        }
      }

      // if player is not clear, try to move around diamond mountains
      if ( null == attackPath )
      {
        // Turns right when the cell to the right is empty but the cell to the right and behind is
        // filled, which keeps the enemy following an obstacle on its right.
        if ( null == arena.GetBlock ( block.position + direction.RotateRight() )
          && null != arena.GetBlock ( block.position + direction.RotateRight()
            + direction.RotateRight().RotateRight() ) )
        {
          direction = direction.RotateRight();
        }
      }
      else
      {
        // compute direction to next point in first attack path square
        Point attackPoint = attackPath[0];
        // Each low-frequency step consumes the first path point. Taking the last point sets the
        // list to null, so the next step asks for a new path.
        attackPath.Remove ( attackPoint );
        if ( 0 == attackPath.Count )
        {
          attackPath = null;
        }
        Point2 attackDirection = new Point2 ( attackPoint ) - position;
        // Normalize gives a diagonal step when the path point is not orthogonally adjacent.
        direction = attackDirection.Normalize();
      }
      
      Force force = new Force ( this, block, direction );
      arena.forces.Add ( force );

      // Clearing positionPrev lets the next Step capture the block's previous position after this
      // force has been applied.
      positionPrev = null;
      playerPosPrev = new Point2 ( arenaHeadPosition );
    }

    public override void Complete ( bool lowFrequentAlso )
    {
      if ( killed )
      {
        return;
      }

      Block block = shape.blocks[0];
      Arena arena = block.arena;
      Block backBlock = arena.GetBlock ( block.position - arena.DirectionGet() );
      if ( null != backBlock && backBlock.falling )
      {
        Sounds.SoundEnemyKilled();
        killed = true;
        arena.SetBlock ( block.position, null );
        // Diamonds are requested for the 3x3 area around the enemy, including its own emptied
        // cell; CreateDiamond may return null for a cell.
        for ( int x = -1; x <= 1; ++x )
        {
          for ( int y = -1; y <= 1; ++y )
          {
            Block createdBlock =
              arena.CreateDiamond ( block.position + new Point2 ( x, y ) );
            if (null!=createdBlock)
            {
              createdBlock.positionPrev = new Point2 (block.position);
            }
          }
        }
      }
    }
  }
}
