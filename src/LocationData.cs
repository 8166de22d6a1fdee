/*
 * Asset listing locations, each with a name and its own list of avatar tint colours.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu (menuName = "Selnevan/Fame/Location Data", fileName = "LocationData")]
public class LocationData : ScriptableObject {
        
    public Location[] locations;

}

[Serializable]
public class Location {

    public string name;
    public List<Color32> avatarTints;

}
