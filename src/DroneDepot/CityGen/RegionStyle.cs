/*
 * City-generation region styles; None is first, so it is the default.
 */
using UnityEngine;
using Vodeo;


namespace DroneDepot.CityGen
{
    public enum RegionStyle
    {
        None,
        DenseGrid,
        MediumGrid
    }
}
