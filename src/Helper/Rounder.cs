namespace Cad.PlugIns.IfcExport.Helper
{
    using System;
    using CyMath;
    using CyMath.Collections;

    /// <summary>
    /// C#-file that provides some helper methods to round coordinate Vectors for
    /// internal, unique dictionary key implementation and also for BBX- and IFC World Coordinate System.
    /// </summary>
    public static class Rounder
    {
        /// <summary>
        /// Rounds the given double coordinates to six decimals. For better external software standard compatibility.
        /// </summary>
        /// <param name="vectorList">Copied  Vector2List.</param>
        /// <returns>New Vector2List with rounded cordinates.</returns>
        public static Vector2List GetRoundedVector2List(Vector2List vectorList)
        {
            Vector2List newVectorList = new Vector2List();

            foreach (Vector2 vector in vectorList)
            {
                newVectorList.Add(new Vector2(
                     Math.Round(vector.x, 6),
                     Math.Round(vector.y, 6)));
            }
            return newVectorList;
        }

        /// <summary>
        /// Rounds the given double coordinates to six decimals. For better external software standard compatibility.
        /// </summary>
        /// <param name="vectorList">Copied Vector3List.</param>
        /// <returns>New Vector3.List with rounded coordinates.</returns>
        public static Vector3List GetRoundedVector3List(this Vector3List vectorList)
        {
            Vector3List newVectorList = new Vector3List();

            foreach (Vector3 vector in vectorList)
            {
                newVectorList.Add(new Vector3(
                     Math.Round(vector.x, 6),
                     Math.Round(vector.y, 6),
                     Math.Round(vector.z, 6)));
            }
            return newVectorList;
        }

        /// <summary>
        /// Rounds the given double coordinate.
        /// </summary>
        /// <param name="d">Value to adapt.</param>
        /// <returns>Value rounded to six decimals.</returns>
        public static double GetRoundedDouble(double d)
        {
            // Six decimals give a fixed key; 1.23456749 and 1.2345675 both become 1.234567 with
            // the default banker's rounding, but values on either side of a rounding boundary
            // still map to different keys.
            return Math.Round(d, 6);
        }

        /// <summary>
        /// Rounds the new Vector3 creation by its given double coordinates to
        /// guarantee identical floating-point values.
        /// </summary>
        /// <param name="vector">Vector3 to adapt.</param>
        /// <returns>New Vector3 with rounded coordinates.</returns>
        public static Vector3 GetRoundedVector3(this Vector3 vector)
        {
            // Coordinates that differ only past the sixth decimal become equal, so vectors rounded
            // here can act as matching keys in the Points dictionary.
            return new Vector3(
                      GetRoundedDouble(vector.x),
                      GetRoundedDouble(vector.y),
                      GetRoundedDouble(vector.z));
        }
    }
}
