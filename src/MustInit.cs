/*
 * Switches each listed object that is inactive in the hierarchy on and off again, letting Awake
 * run early.
 */
using System.Collections.Generic;
using UnityEngine;

public class MustInit : MonoBehaviour
{
	public List<GameObject> mustAwake;
	
    public void Awake ()
    {
	    foreach(var gameObject in mustAwake)
	    {
	    	if(!gameObject.activeInHierarchy)
	    	{
	    		gameObject.SetActive (true);
	    		gameObject.SetActive (false);
	    	}
	    }
    }
}
