using UnityEngine;

[RequireComponent (typeof(BoxCollider))]
[RequireComponent (typeof(MeshRenderer))]
[RequireComponent (typeof(TextMesh))]
public class LocalizeThis : MonoBehaviour
{
	//is set in inspector
	public Localisation.LocalisationFilesNeeded locadata;

	//references to other scripts/gameobjects
	private Localisation loca;

	//misc
	private bool alreadyLocalized;
	

	void Start()
	{
		loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
		Localize();
	}



	void Localize( uint useThisID = 0,  int replaceWith = -1)
	{
		// An id of 0 means nothing to localize, and this applies even when a script passes
		// useThisID. The flag stops Start and later calls from localizing twice.
		if(locadata.id == 0 || alreadyLocalized)
		{
			return;
		}
		alreadyLocalized = true;

		//references if no editor-links are given
		if(locadata.tm == null)
		{
			// This is the fallback when the inspector links are empty. The BoxCollider is disabled
			// only in this branch.
			locadata.tm = GetComponent<TextMesh>();
			locadata.mr = GetComponent<MeshRenderer>();
			locadata.bc = GetComponent<BoxCollider>();
			locadata.bc.enabled = false;
		}

		if(loca == null)
		{
			loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
		}

		// A nonzero useThisID overrides the inspector id for this call only. The current text goes
		// to GetString along with replaceWith.
		if(useThisID != 0)
		{
			locadata.tm.text = loca.GetString(useThisID, replaceWith, locadata.tm.text);
		}
		else
		{
			locadata.tm.text = loca.GetString(locadata.id, replaceWith, locadata.tm.text);
		}

		
		loca.AdjustText(ref locadata);
	}
	

	
	
	
	/// <summary>
	/// Clearing the flag lets scripts localize again after Start has already run.
	/// </summary>
	public void ScriptLocalisation(uint useThisID = 0,  int replaceWith=-1)
	{
		alreadyLocalized = false;
		Localize(useThisID, replaceWith);
		
	}




	//this function inserts a given text without localisation.
	//additionally, the text is adjusted afterwards, which would be lost if you would need to adjust the text after localization.
	public void ScriptInsertText(string t, bool _tryWithoutLineBreaks = true, string errorCode = "")
	{
		if(locadata.tm == null)
		{
			locadata.tm = GetComponent<TextMesh>();
			locadata.mr = GetComponent<MeshRenderer>();
			locadata.bc = GetComponent<BoxCollider>();
			locadata.bc.enabled = false;
		}

		if(errorCode!=string.Empty)
		{
			// The error code goes in parentheses after a leading space, e.g. "Fail" and "E1" give
			// " Fail(E1)".
			locadata.tm.text = " "+t + "(" + errorCode + ")";
		}
		else{
			locadata.tm.text =  t;
		}
		locadata.tryWithoutLineBreaks =  _tryWithoutLineBreaks;

		if(loca == null)
		{
			loca = GameObject.FindGameObjectWithTag("LocaObject").GetComponent<Localisation>();
		}

		loca.AdjustText(ref locadata);
	}

}
