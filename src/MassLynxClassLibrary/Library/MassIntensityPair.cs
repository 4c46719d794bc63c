/*
 * Pairs one spectrum peak's mass with its intensity, and turns the parallel mass and intensity
 * arrays that a library record yields into a list of such pairs. Each pair, or a whole list, can
 * then be written to the debug output.
 */
using System.Collections.Generic;

namespace MassLynxClassLibrary.Library
{
    public class MassIntensityPair
    {
        private float mass;
        public float Mass
        {
            get { return mass; }
            set { mass = value; }
        }
        private float intensity;
        public float Intensity
        {
            get { return intensity; }
            set { intensity = value; }
        }

        public MassIntensityPair(float mass, float intensity)
        {
            this.mass = mass;
            this.intensity = intensity;
        }
        public void Show()
        {
            UtilityClassLibrary.QPDebug.WriteLine("{0} {1}", mass, intensity);
        }
        /// <summary>
        /// Pairs the arrays index by index, so masses {50.5, 77} with intensities {10, 999} give
        /// (50.5, 10) then (77, 999). Arrays of different lengths give null instead of a list.
        /// </summary>
        public static List<MassIntensityPair> CreateList(float[] masses, float[] intensities)
        {
            if (masses.Length != intensities.Length)
            {
                return null;
            }
            int size = masses.Length;
            List<MassIntensityPair> pairs = new List<MassIntensityPair>(size);
            for (int i = 0; i < size; i++)
            {
                pairs.Add(new MassIntensityPair(masses[i], intensities[i]));
            }  
            return pairs;
        }
        /// <summary>
        /// Shows each pair; a null list, as an empty spectrum gives, shows nothing.
        /// </summary>
        public static void Show(List<MassIntensityPair> pairs)
        {
            if (pairs != null)
            {
                foreach (MassIntensityPair pair in pairs)
                {
                    pair.Show();
                }
            }
        }
    }
}
