/*
 * Captures up to two active touch contacts from a touch frame as device ids plus positions in a
 * normalized space, and lets callers tell whether the set of fingers changed. Id -1 marks an
 * absent contact, which IsEmpty, IsOne and IsTwo test, and equality looks only at the ids.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xna.Framework;
using TouchAction = System.Windows.Input.TouchAction;
using Point = System.Windows.Point;

namespace Globify.Utils
{
    public struct TouchData
    {
        public int Id1;
        public int Id2;
        public Vector3 Pos1;
        public Vector3 Pos2;

        public TouchData(int id1, int id2, Vector3 pos1, Vector3 pos2)
        {
            Id1 = id1;
            Id2 = id2;
            Pos1 = pos1;
            Pos2 = pos2;
        }

        public static TouchData FromTouchPointCollection(TouchPointCollection touchPoints, float length, float widthLengthRatio, float heightLengthRatio)
        {
            // Contacts whose action is Up are dropped, so a finger lifting in this frame no longer
            // counts. Any contacts beyond the first two are ignored.
            var validPoints = new System.Collections.Generic.List<TouchPoint>();
            foreach (var point in touchPoints)
                if (point.Action != TouchAction.Up)
                    validPoints.Add(point);

            switch (validPoints.Count)
            {
                case 0:
                    return new TouchData(-1, -1, Vector3.Zero, Vector3.Zero);
                case 1:
                    return new TouchData(validPoints[0].TouchDevice.Id, -1, GetRelativeCoords(validPoints[0].Position, length, widthLengthRatio, heightLengthRatio), Vector3.Zero);
                default:
                    return new TouchData(validPoints[0].TouchDevice.Id, validPoints[1].TouchDevice.Id,
                        GetRelativeCoords(validPoints[0].Position, length, widthLengthRatio, heightLengthRatio), GetRelativeCoords(validPoints[1].Position, length, widthLengthRatio, heightLengthRatio));
            }
        }

        private static Vector3 GetRelativeCoords(Point pos, float length, float widthLengthRatio, float heightLengthRatio)
        {
            // Scales by 2/length and shifts by the ratio. With length 480 and ratio 1, X 0 maps to
            // -1, 240 to 0 and 480 to 1. Z is always 0.
            return new Vector3((float)pos.X * 2f / length - widthLengthRatio, (float)pos.Y * 2f / length - heightLengthRatio, 0);
        }

        /// <summary>
        /// Compares ids only, so moved fingers still compare equal, while a finger added, lifted or
        /// swapped between slots makes the values differ.
        /// </summary>
        public static bool operator ==(TouchData td1, TouchData td2)
        {
            return (td1.Id1 == td2.Id1) && (td1.Id2 == td2.Id2);
        }

        public static bool operator !=(TouchData td1, TouchData td2)
        {
            return (td1.Id1 != td2.Id1) || (td1.Id2 != td2.Id2);
        }

        public bool IsTwo()
        {
            return Id1 != -1 && Id2 != -1;
        }

        public bool IsOne()
        {
            return Id1 != -1 && Id2 == -1;
        }

        public bool IsEmpty()
        {
            return Id1 == -1 && Id2 == -1;
        }

        public bool Equals(TouchData other)
        {
            return other.Id1 == Id1 && other.Id2 == Id2;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj.GetType() != typeof(TouchData)) return false;
            return Equals((TouchData)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Built from the same two ids that Equals compares, so equal values always get
                // equal hashes.
                var result = Id1;
                result = (result * 397) ^ Id2;
                return result;
            }
        }
    }
}
