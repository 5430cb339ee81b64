/*
 * Loads a semicolon-separated CSV text asset into per-id records that hold one string per
 * language, picks a language from the system setting, and returns translated strings by numeric
 * id, putting a number in place of '#'. Awake keeps a single instance and Start builds the tables,
 * so lookups only find texts after Start has run; before that every id comes back as "ID NOT
 * FOUND". AdjustText fits a TextMesh into its BoxCollider by shrinking the font or inserting line
 * breaks, and briefly activates a hidden object so its bounds can be measured.
 */
using UnityEngine;
using System.Collections.Generic;

public class Localisation : MonoBehaviour {
	
	public TextAsset csvFile; // Reference to the CSV file
	/// <summary>
	/// Indexed as [column, row]; CreateLanguages sets it to null once the records are built.
	/// </summary>
	string[,] csvGrid; // Store the CSV in a two-dimensional array
	/// <summary>
	/// Index into the switch in GetLocaText. After CreateLanguages it can only be 0, 1, 2, 3, 4, 6
	/// or 7, because the second switch there turns 5 and 8 to 11 into 0.
	/// </summary>
	int detectedLanguage;
	
	public const char lineSeparator = '\n'; // It defines line seperate character
	public const char cellSeparator = ';';
	
	const bool lokaIsOn = true;
	
	/// <summary>
	/// Position n holds the text whose CSV id is allTextIdToStructNr[n]. Position 0 stays null
	/// because it belongs to the header placeholder.
	/// </summary>
	DifferentLanguages[] allTexts;
	
	/// <summary>
	/// Found by a linear IndexOf. If an id appears twice, the first row with that id is the one
	/// returned.
	/// </summary>
	List<int> allTextIdToStructNr = new List<int>();
	
	[System.Serializable]
	public class LocalisationFilesNeeded
	{
		public uint id;
		
		[HideInInspector]
		public TextMesh tm;
		[HideInInspector]
		public MeshRenderer mr;
		[HideInInspector]
		public BoxCollider bc;

		[HideInInspector]
		public float replaceForNr;
		
		//adjust text if the text has a boxcollider/is too big for its box		
		public bool tryWithoutLineBreaks = true;
		
		private LocalisationFilesNeeded()
		{
			replaceForNr = -1; // no replacing needed
		}		
	}

	/// <summary>
	/// CreateLanguages fills english, german, spanish, italian, french, portuguese and turkish from
	/// columns 1 to 5, 7 and 8. All other fields keep their empty-string start value.
	/// </summary>
	public class DifferentLanguages
	{
		public string english = string.Empty;
		public string german = string.Empty;
		public string spanish = string.Empty;
		public string italian = string.Empty;
		public string french = string.Empty;
		public string russian = string.Empty;
		public string portuguese = string.Empty;
		public string turkish = string.Empty;
		public string chinese = string.Empty;
		public string chineseSimplified = string.Empty;
		public string japanese = string.Empty;
		public string korean = string.Empty;
		
	}
	
	void Awake () {
		// The instance whose Awake runs destroys every other Localisation object. After a scene
		// load, the newly loaded one replaces the persistent one and reads the CSV again in its
		// own Start.
		if(FindObjectsOfType(typeof(Localisation)).Length > 1) //if we are the second obj_managers and the level changes
		{
			foreach(Localisation om in FindObjectsOfType(typeof(Localisation)))
			{
				if(om!=this) //do everytime (also the first time)
				{
					Destroy(om.gameObject); //destroy all others
				}
			}
		}
	}
	
	void Start () {
		DontDestroyOnLoad(gameObject);
		//just one singleton
		
		GetCSVGrid(); // load the CSVGrid
	}
	
	/// <summary>
	/// The cast from uint is unchecked, so uint.MaxValue becomes -1. That matches the header
	/// placeholder and returns "O.O" because position 0 is null.
	/// </summary>
	public string GetString(uint textId, float replaceWithNr = -1 , string txtWas = "")
	{		
		return GetLocaText((int)textId, replaceWithNr, txtWas);
	}

	string GetLocaText(int id, float nr = -1, string txtWas = ""){
		
		string answer = string.Empty;
		
		// Example: with the list [-1, 5, 12], id 12 becomes position 2, and allTexts[2] is read.
		int convertedId = allTextIdToStructNr.IndexOf(id);
		if (convertedId == -1) {
			Debug.LogWarning("allTextIdToStructNr of id "+id+" not found!");
			return "ID NOT FOUND ("+txtWas+")";
		}
		
		id = convertedId;

		// If allTexts is missing, the text returned depends on txtWas: "t" gives a fixed apology,
		// an empty txtWas gives "NOPE!", and any other value is returned as it is.
		if (allTexts == null || allTexts.Length <= id) {
			Debug.LogWarning("LOKA ID NOT GIVEN ("+id+")");
			
			if (txtWas == "t") {
				return "LOKA ID NOT GIVEN, SORRY FOR THAT!";
			}
			else if (txtWas == string.Empty) {
				return "NOPE!";
			}
			
			return txtWas;
		}
		else if (allTexts[id] == null ) {
			Debug.Log("EMPTY ELEMENT IN LOKA");
			return "O.O";
		}
		
		//read txt in systemLanguage
		switch(detectedLanguage)
		{
		case 0:
			answer = allTexts[id].english;
			break;
		case 1:
			answer = allTexts[id].german;
			break;
		case 2:
			answer = allTexts[id].spanish;
			break;
		case 3:
			answer = allTexts[id].italian;
			break;
		case 4:
			answer = allTexts[id].french;
			break;
		case 5:
			answer = allTexts[id].russian;
			break;
		case 6:
			answer = allTexts[id].portuguese;
			break;
		case 7:
			answer = allTexts[id].turkish;
			break;
		case 8:
			answer = allTexts[id].chineseSimplified;
			break;
		case 9:
			answer = allTexts[id].chinese;
			break;
		case 10:
			answer = allTexts[id].japanese;
			break;
		case 11:
			answer = allTexts[id].korean;
			break;
		
		}
		
		//replace
		if(nr != -1)
		{
			if(answer.Contains("#"))
			{
				answer = answer.Replace("#", nr.ToString());
			}
		}
		
		return answer;
	}
	
	
	void GetCSVGrid()
	{
		csvGrid = SplitCsvGrid(csvFile.text);
		
		// The second figure is the number of lines plus one, since SplitCsvGrid adds an extra row.
		Debug.Log("size = "+(1+csvGrid.GetUpperBound(0)) + "," + (1+csvGrid.GetUpperBound(1)));
		
		CreateLanguages();
	}
	
	/// <summary>
	/// The column count comes from the first line. For example, "id;en;de\n1;Hi;Hallo" gives a
	/// [3,3] grid, and the last row is left null. No later line may have more cells than the
	/// header. Lines are split on '\n' only, so with CRLF line ends the last cell of each line
	/// keeps its '\r'.
	/// </summary>
	string[,] SplitCsvGrid(string csvText){
		string[] lines = csvText.Split(lineSeparator);
		int width = lines[0].Split(cellSeparator).Length - 1;
		string[,] outputGrid = new string[width + 1, lines.Length + 1];
		
		for (int i = 0; i < lines.Length; i++) {
			string[] lineSet = lines[i].Split(cellSeparator);
			
			for (int j = 0; j < lineSet.Length; j++) {
				outputGrid[j,i] = lineSet[j];
			}
		}
		
		return outputGrid;
	}
	
	void CreateLanguages(){ //convert into multidimensial array
		
		// uBound equals the number of lines, so the loop visits every line after the header and
		// skips the extra empty grid row. It also leaves room in allTexts for the placeholder and
		// every data row.
		int uBound = csvGrid.GetUpperBound(1);
		allTexts = new DifferentLanguages[uBound];
		
		// The -1 placeholder takes position 0, which stands for the header row. Each text is stored
		// at the position its id gets here, which GetLocaText looks up.
		allTextIdToStructNr.Add(-1);
		
		for(int i = 1; i < uBound; i++)
		{
			
			// Rows with an empty id are skipped and get no position, which keeps positions dense.
			// A trailing newline produces such an empty row.
			if(csvGrid[0,i] == string.Empty || csvGrid[0,i] == null)
				continue;
			
			// int.Parse throws a FormatException when an id cell is not a whole number.
			allTextIdToStructNr.Add(int.Parse(csvGrid[0,i]));
		
			// This is the position just added; the first data row gets 1.
			int nr = allTextIdToStructNr.Count - 1;
			allTexts[nr] = new DifferentLanguages();
			
			allTexts[nr].english = csvGrid[1,i];
			allTexts[nr].german = csvGrid[2,i];
			allTexts[nr].spanish = csvGrid[3,i];
			allTexts[nr].italian = csvGrid[4,i];
			allTexts[nr].french = csvGrid[5,i];
			allTexts[nr].portuguese = csvGrid[7,i];
			allTexts[nr].turkish = csvGrid[8,i];
		}
		
		// After this, the instance cannot read the CSV again.
		csvGrid = null;
		csvFile = null;
		
		// Any language not listed here falls back to English (0) and logs a message.
		switch(Application.systemLanguage)
		{
		case SystemLanguage.English:
			detectedLanguage = 0;
			break;
		case SystemLanguage.German:
			detectedLanguage = 1;
			break;
		case SystemLanguage.Spanish:
			detectedLanguage = 2;
			break;
		case SystemLanguage.Italian:
			detectedLanguage = 3;
			break;
		case SystemLanguage.French:
			detectedLanguage = 4;
			break;
		case SystemLanguage.Russian:
			detectedLanguage = 5;
			break;
		case SystemLanguage.Portuguese:
			detectedLanguage = 6;
			break;
		case SystemLanguage.Turkish:
			detectedLanguage = 7;
			break;
		case SystemLanguage.ChineseSimplified:
			detectedLanguage = 8;
			break;
		case SystemLanguage.Chinese:
			detectedLanguage = 9;
			break;
		case SystemLanguage.Japanese:
			detectedLanguage = 10;
			break;
		case SystemLanguage.Korean:
			detectedLanguage = 11;
			break;
		case SystemLanguage.Afrikaans:
		case SystemLanguage.Arabic:
		case SystemLanguage.Basque:
		case SystemLanguage.Belarusian:
		case SystemLanguage.Bulgarian:
		case SystemLanguage.Catalan:
		case SystemLanguage.Czech:
		case SystemLanguage.Danish:
		case SystemLanguage.Dutch:
		case SystemLanguage.Estonian:
		case SystemLanguage.Faroese:
		case SystemLanguage.Finnish:
		case SystemLanguage.Greek:
		case SystemLanguage.Hebrew:
		case SystemLanguage.Hungarian:
		case SystemLanguage.Icelandic:
		case SystemLanguage.Indonesian:
		case SystemLanguage.Latvian:
		case SystemLanguage.Lithuanian:
		case SystemLanguage.Norwegian:
		case SystemLanguage.Polish:
		case SystemLanguage.Romanian:
		case SystemLanguage.SerboCroatian:
		case SystemLanguage.Slovak:
		case SystemLanguage.Slovenian:
		case SystemLanguage.Swedish:
		case SystemLanguage.Thai:
		case SystemLanguage.Ukrainian:
		case SystemLanguage.Vietnamese:
			Debug.Log("Language "+Application.systemLanguage.ToString() + " not localized");
			detectedLanguage = 0;
			break;
		case SystemLanguage.Unknown:
			Debug.Log("Unknown language");
			detectedLanguage = 0;
			break;
		default:
			Debug.Log("Language not implemented in Unity");
			detectedLanguage = 0;
			break;
		}
		
		switch(detectedLanguage)
		{
		case 5:		//russian
		case 8:		//ChineseSimplified
		case 9:		//Chinese
		case 10:	//Japanise
		case 11:	//Korean
			detectedLanguage = 0;
			break;
		}
		
		Debug.Log("detectedLanguage = "+detectedLanguage);
	}

	/// <summary>
	/// The TextMesh must have a MeshRenderer and a BoxCollider on the same object. The collider is
	/// turned on only so its bounds can be measured, and the exits after measuring turn it off
	/// again.
	/// </summary>
	public void AdjustText(ref LocalisationFilesNeeded locaFiles) {
		
		locaFiles.mr = locaFiles.tm.GetComponent<MeshRenderer>();
		locaFiles.bc = locaFiles.tm.GetComponent<BoxCollider>();
		locaFiles.bc.enabled = true;

		string lokaText = locaFiles.tm.text;
	
		// Empty text, or a single blank, is replaced by a visible placeholder. The method then
		// returns while the collider is still enabled.
		if (lokaText == null || lokaText == string.Empty || lokaText == " ")
		{
			Debug.LogWarning("AdjustText ERROR, we received an empty string from the Localisation to adjust!");
			lokaText = "HOPPLA";
			locaFiles.tm.text = lokaText;
			return;
		}

		bool exitloop = false;
		int loadCountTop = 50;
		int loadCount = 0;

		int pos = 0;
		int talktxtlength = lokaText.Length;

		int counterminus = 0;
		int countermax = 4;
		// This is the font step used for every shrink. With fontSize 100 it is 100/100/4*20 = 5;
		// with fontSize 40 it is 0.4/4*20 = 2. It is at least 1, so small fonts still shrink.
		int smallstep = Mathf.Max(1, Mathf.RoundToInt((float)locaFiles.tm.fontSize/ 100 / 4 * 20));
		bool wasdeactivated = false;
		bool wasactiveself = true;
		Transform formerparent = null;

		// An inactive object is detached from its parent and activated so its bounds are real. The
		// parent and activeSelf state are put back before each later return.
		if (!locaFiles.mr.gameObject.activeInHierarchy) 
		{
			wasdeactivated = true;
			wasactiveself = locaFiles.mr.gameObject.activeSelf;
			formerparent = locaFiles.mr.transform.parent;
			locaFiles.mr.transform.parent = null;
			locaFiles.mr.gameObject.SetActive(true);
		}
		// The collider's world-space width and height are the box the text must fit into.
		float tx = locaFiles.bc.bounds.size.x;
		float ty = locaFiles.bc.bounds.size.y;

		if (locaFiles.tryWithoutLineBreaks) 
		{
			// If the text already fits on one line, it is left unchanged.
			if (locaFiles.mr.bounds.size.x < tx)
			{
				if (wasdeactivated) 
				{
					locaFiles.mr.transform.parent = formerparent;
					locaFiles.mr.gameObject.SetActive(wasactiveself);
				}
				locaFiles.bc.enabled = false;
				return;
			}

			bool exit = false;
			bool tryWrapping = false;
			// This shrinks the font by at most countermax steps while the single line is too wide.
			// If it still does not fit, tryWrapping ends the loop and wrapping is tried instead.
			while (!exit && !tryWrapping) 
			{
				if (locaFiles.mr.bounds.size.x > tx) 
				{
					if (counterminus < countermax) 
					{
						locaFiles.tm.fontSize -= smallstep;
						counterminus++;
					}
					else 
					{
						tryWrapping = true;
					}
				}
				else 
				{
					exit = true;
				}
			}

			if (exit) 
			{
				if (wasdeactivated) {
					locaFiles.mr.transform.parent = formerparent;
					locaFiles.mr.gameObject.SetActive(wasactiveself);
				}
				locaFiles.bc.enabled = false;
				return;
			}

			// counterminus equals countermax here, so this undoes all the shrinks. For example,
			// size 100 with step 5 shrinks to 80 and is restored to 100.
			locaFiles.tm.fontSize += smallstep * countermax;
			counterminus = 0;
		}


		// Wrapping is tried only when a line is at most half the box height, meaning at least two
		// lines fit. Otherwise the else branch only shrinks the font.
		if (locaFiles.mr.bounds.size.y * 2 < ty) 
		{
			locaFiles.tm.text = string.Empty;

			// Each pass appends characters until the rendered width reaches tx or the text runs
			// out. The pass then breaks the line, and passes are capped at 50.
			while (!exitloop && loadCount < loadCountTop) 
			{
				//blanks dont get into the 2nd line
				if (lokaText[pos] == ' ')
					if (pos == 0 || lokaText[pos - 1] == lineSeparator)
						pos++;
				
				while(pos < talktxtlength && locaFiles.mr.bounds.size.x < tx)
				{
					locaFiles.tm.text += lokaText[pos];
					pos++;
				}

				// Setting exitloop and continuing ends the outer loop at its next check.
				if (pos == talktxtlength) 
				{
					exitloop = true;
					continue; //now it doesnt do the next loop step
				}

				// This breaks at the last blank of the text built so far. With no blank, the font
				// shrinks up to countermax times. After that the size is restored, the word is
				// hyphenated two characters before the end and the next line may shrink again.
				int blankpos = locaFiles.tm.text.LastIndexOf(' ');
				if (blankpos == -1) 
				{
					//if no blank
					if (counterminus < countermax) 
					{
					locaFiles.tm.fontSize -= smallstep;
					counterminus++;
					}
					else 
					{
						locaFiles.tm.fontSize += smallstep * countermax;
						// The last two characters move to the next line after a hyphen. For
						// example, "Donaudampf" becomes "Donaudam-\npf". This needs at least two
						// characters of text.
						locaFiles.tm.text = locaFiles.tm.text.Insert(locaFiles.tm.text.Length-2, "-" + lineSeparator);
						counterminus = 0;
					}
				}
				else
				{
					// The blank becomes a line break, so the part after it starts the next line
					// and appending continues.
					locaFiles.tm.text = locaFiles.tm.text.Remove(blankpos, 1); // Remove from middle 
					locaFiles.tm.text = locaFiles.tm.text.Insert(blankpos, ""+lineSeparator); // add here lineseperator
				}

				loadCount++;
			}

			// After wrapping, the font shrinks by one step at a time, at most 20 times, while the
			// text is taller than the box.
			loadCountTop = 20;
			loadCount = 0;
			while (locaFiles.mr.bounds.size.y > ty && loadCount < loadCountTop) {
				locaFiles.tm.fontSize -= smallstep;
				loadCount++;
			}


		}
		else 
		{
			// This starts four steps smaller, then keeps shrinking until the width fits.
			locaFiles.tm.fontSize -= smallstep * 4;
			while (locaFiles.mr.bounds.size.x > tx) 
			{
				locaFiles.tm.fontSize -= smallstep;
			}
		}

		if (wasdeactivated) {
			locaFiles.mr.transform.parent = formerparent;
			locaFiles.mr.gameObject.SetActive(wasactiveself);
		}
		locaFiles.bc.enabled = false;
	}

	/// <summary>
	/// Replaces the first blank in tm.text with a line break and returns true. A blank at position
	/// 0 or no blank at all leaves the text unchanged and returns false.
	/// </summary>
	bool MakeLineBreak(ref TextMesh tm, ref MeshRenderer mr, string lokaText)
	{
		int pos = tm.text.IndexOf(" ");
		if (pos > 0) { //-1 or 0
			tm.text = tm.text.Remove(pos, 1);
			tm.text = tm.text.Insert(pos, "" + lineSeparator);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// This numbering differs from detectedLanguage's; for example, Portuguese is 7 here and 6
	/// there, so the two must not be mixed. Unlisted languages return 0.
	/// </summary>
	public static int LanguageToInt() {
		switch (Application.systemLanguage)
		{
		case SystemLanguage.English: return 0;
		case SystemLanguage.German: return 1;
		case SystemLanguage.Spanish: return 2;
		case SystemLanguage.Italian: return 3;
		case SystemLanguage.French: return 4;
		case SystemLanguage.Russian: return 6;
		case SystemLanguage.Portuguese: return 7;
		case SystemLanguage.Turkish: return 8;
		case SystemLanguage.Chinese: return 9;
		case SystemLanguage.ChineseSimplified: return 10;
		case SystemLanguage.Japanese: return 11;
		case SystemLanguage.Korean: return 12;
		default: return 0;
		}
	}
}
