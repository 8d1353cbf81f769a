/*
 * A mutable integer grid point or step for the block engine, with conversions to and from XNA
 * Point and Vector2. Each operator and transform returns a new instance and leaves its operands
 * unchanged. Y grows downward, and deltas is indexed in the order of the directions enum. Equality
 * is not overridden, so == compares references; callers compare ToPoint() results to test
 * coordinates.
 */
using System;
using Microsoft.Xna.Framework;

namespace SmackPack.RockEngine
{
  class Point2
  {
    public enum directions
    {
      right, down, left, up
    }

    public static Point2[] deltas = new Point2[] {
      new Point2 (  1,  0 ),
      new Point2 (  0,  1 ),
      new Point2 ( -1,  0 ),
      new Point2 (  0, -1 ) };

    public int X;
    public int Y;
    public Point2 ( int X, int Y )
    {
      this.X = X;
      this.Y = Y;
    }
    public Point2 () : this ( 0, 0 )
    {
    }
    public Point2 ( Point2 point )
      : this ( point.X, point.Y )
    {
    }

    public Point2 ( float X, float Y )
      : this ( new Vector2 ( X, Y ) )
    {
    }
    public Point2 ( Point position )
      : this ( position.X, position.Y )
    {
    }
    /// <summary>
    /// Convert.ToInt32 rounds to the nearest integer with ties going to even, so 2.5 becomes 2 and
    /// 3.5 becomes 4. The float constructor and the float multiply both pass through here.
    /// </summary>
    public Point2 ( Vector2 position )
      : this ( Convert.ToInt32 ( position.X ), Convert.ToInt32 ( position.Y ) )
    {
    }
    /// <summary>
    /// Rotation 0 gives (0, 1) and pi/2 gives (1, 0); Angle maps each of the four unit steps back
    /// to its angle.
    /// </summary>
    public Point2 ( float rotation )
      : this ( (int) Math.Round ( Math.Sin ( rotation ) ),
               (int) Math.Round ( Math.Cos ( rotation ) ) )
    {
    }
    public Point ToPoint()
    {
      return new Point ( X, Y );
    }
    public Vector2 ToVector2()
    {
      return new Vector2 ( X, Y );
    }
    public Point2 Offset ( int deltaX, int deltaY )
    {
      return new Point2 ( X + deltaX, Y + deltaY );
    }
    public int Length()
    {
      return Math.Abs ( X ) + Math.Abs ( Y );
    }
    public Boolean Horizontal()
    {
      return 0 != X;
    }
    public Boolean Vertical()
    {
      return 0 != Y;
    }
    public Boolean Zero()
    {
      return ( 0 == X && 0 == Y );
    }
    /// <summary>
    /// Can return a diagonal step: (3, -2) becomes (1, -1).
    /// </summary>
    public Point2 Normalize()
    {
      return new Point2 ( Math.Sign ( X ), Math.Sign ( Y ) );
    }
    /// <summary>
    /// With Y pointing down this turns clockwise, so right (1, 0) becomes down (0, 1).
    /// </summary>
    public Point2 RotateRight()
    {
      return new Point2 ( -Y, X );
    }
    public Point2 RotateLeft()
    {
      return new Point2 ( Y, -X );
    }
    public Point2 Invert()
    {
      return new Point2 ( -X, -Y );
    }
    public Point2 Twist()
    {
      return new Point2 ( Y, X );
    }
    public static Point2 operator +( Point2 p1, Point2 p2 )
    {
      return new Point2 ( p1.X + p2.X, p1.Y + p2.Y );
    }
    public static Point2 operator -( Point2 p1 )
    {
      return new Point2 ( -p1.X, -p1.Y );
    }
    public static Point2 operator -( Point2 p1, Point2 p2 )
    {
      return new Point2 ( p1.X - p2.X, p1.Y - p2.Y );
    }
    public static Point2 operator *( Point2 p1, float s )
    {
      return new Point2 ( p1.X * s, p1.Y * s );
    }
    public static Point2 operator *( Point2 p1, Point2 p2 )
    {
      return new Point2 ( p1.X * p2.X, p1.Y * p2.Y );
    }
    public static Point2 operator *( Point2 p1, int a )
    {
      return new Point2 ( p1.X * a, p1.Y * a );
    }
    /// <summary>
    /// True when any nonzero component has the same sign as the direction's component. (1, 1) is
    /// aligned with (1, 0), and (0, 0) is aligned with nothing.
    /// </summary>
    public Boolean Aligned ( Point2 direction )
    {
      return
           ( 0 != X && Math.Sign ( X ) == Math.Sign ( direction.X ) )
        || ( 0 != Y && Math.Sign ( Y ) == Math.Sign ( direction.Y ) );
    }
    public Boolean Opposite ( Point2 direction )
    {
      return
           ( 0 != X && Math.Sign ( X ) == -Math.Sign ( direction.X ) )
        || ( 0 != Y && Math.Sign ( Y ) == -Math.Sign ( direction.Y ) );
    }

    public double Angle()
    {
      // (0, 1) gives atan2(1, 0) - pi/2 = 0 and (1, 0) gives pi - pi/2 = pi/2, matching the
      // rotation constructor.
      return Math.Atan2 ( Y, -X ) - Math.PI / 2;
    }

    public Boolean Adjacent ( Point2 p1 )
    {
      Point2 diff = p1 - this;
      // Uses Manhattan length, so only the four orthogonal neighbours count; diagonal neighbours
      // have length 2.
      return 1 == diff.Length();
    }

    public int DistanceOrthogonal ( Point2 p1 )
    {
      return Math.Abs ( X - p1.X ) + Math.Abs ( Y - p1.Y );
    }

    public int Distance ( Point2 p1 )
    {
      // Euclidean distance rounded up: from (0, 0) to (1, 1) it is ceil(1.414) = 2.
      return (int) Math.Ceiling ( Math.Sqrt ( ( X - p1.X ) * ( X - p1.X ) + ( Y - p1.Y ) * ( Y - p1.Y ) ) );
    }

    public override String ToString()
    {
      return "(" + X + ", " + Y + ")";
    }
  }
}
