/*
 * Downloads the online level list, cycles through it and keeps the player's online records on
 * disk. Start loads the saved OnlineLevelInfo and starts the download. getNextOnlineLevel picks
 * the next level and fetches its vote and play counters into the thumb texts. voteLevel and
 * finishedOnlineLevel both go through increaseInfo, which runs one read-then-increment request at
 * a time and records the result locally. saveOnlineInfo writes onlineInfo with BinaryFormatter,
 * and loadOnlineInfo reads it back through OnlineInfoBinder, which admits only a listed set of
 * type names.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

[Serializable]
class TempLevel
{
	public int[] levelArray;
	public int currentPad;
	public int[] levelStates;
	public int[] levelMovements;
}

public class OnlineLevelsManager : MonoBehaviour {
	public List<Level> levels = new List<Level> ();

	public Level currentLevel;

	string savePath;
	
	public static bool isPlayingOnline = false;

	OnlineLevelInfo onlineInfo;

	public GameObject onlineButton;

	Vector3 thumbsScale;

	public GameObject thumbsDown, thumbsUp;

	TextMesh upText, downText;

	public TextMesh screenText;

	// Use this for initialization
	void Start () {
		// savePath must be set before loadOnlineInfo runs, because that method checks this file.
		savePath = Application.persistentDataPath + "/onlineLevels.dat";
		StartCoroutine (downloadLevels ());

		loadOnlineInfo ();

		// The first child of each thumb holds its counter text; the up thumb's starting scale is
		// the base that vote highlighting multiplies by 1.2 or 0.9.
		upText = thumbsUp.transform.GetChild (0).GetComponent<TextMesh> ();
		downText = thumbsDown.transform.GetChild (0).GetComponent<TextMesh> ();

		thumbsScale = thumbsUp.transform.localScale;
	}

	/// <summary>
	/// Marks the level finished and sends its play count only if that has not been sent yet. If
	/// increaseInfo is busy, nothing is sent now, and a later finish tries again because
	/// sentPlayedOnline changes only after a successful write.
	/// </summary>
	public void finishedOnlineLevel(){
		onlineInfo.finished (currentLevel.getLevelNumber () + string.Empty);

		if (!onlineInfo.playedWasSent (currentLevel.getLevelNumber () + string.Empty)) {
			increaseInfo ("played");
		}

		saveOnlineInfo ();
	}

	/// <summary>
	/// True while an increaseInfoOnline request runs; increaseInfo refuses new updates until the
	/// coroutine clears it, which it does on both its error and success exits.
	/// </summary>
	bool processing;

	IEnumerator downloadLevels(){

		// The online button stays hidden while no levels are known. On an empty download the
		// previous list is kept.
		if (levels.Count == 0) {
			onlineButton.SetActive (false);
		}
		List<Level> temporaryLevels = new List<Level>();

		WWW request = new WWW("https://levels-db.example/levels/.json");
		yield return request;

		string received = request.text;
		
		string[] pieces = received.Split (new[] { '"' });

		// Splitting on quotes puts the key of each entry two places before its value: for
		// {"12":"t/4/0,1,..."} the pieces are {, 12, :, t/4/0,1,... so i=3 reads the value and
		// pieces[1] the key, then i=7 the next entry.
		for(int i = 3; i< pieces.Length; i+=4){
			if(pieces[i].Split(new[] { '/' }).Length == 3){ //make sure we have a well constructed string, it should have three fields: a timestamp, a vote and the level
				string[] tiles = pieces[i].Split(new[] { '/' })[2].Split(new[] { ',' });//this is an array of all the number pieces of a level

				int[] levelArray = new int[70];
				// A level takes exactly 70 tiles; fewer fields, or a non-number here or in the
				// other parsed fields, throws and ends the coroutine without replacing levels.
				for(int k = 0; k<70; k++){
					levelArray[k] = int.Parse(tiles[k]);
				}
				// The middle field and the entry key are parsed as integers and passed to Level
				// with the tiles.
				temporaryLevels.Add(new Level(levelArray, int.Parse(pieces[i].Split(new[] { '/' })[1]), int.Parse(pieces[i-2]), true));
			}
		}
		print ("downloaded " + temporaryLevels.Count + " levels from DB");
		if (temporaryLevels.Count > 0) {
			onlineButton.SetActive (true);
			levels = temporaryLevels;
		}

		if (levels.Count > 0) {
			onlineButton.SetActive (true);
		}
	}

	/// <summary>
	/// Adds one to the counter stored under information/&lt;timeStamp&gt;/&lt;type&gt;: it first
	/// reads the current value, then sends value+1 back as a POST that carries a PUT override
	/// header.
	/// </summary>
	IEnumerator increaseInfoOnline(string type, string timeStamp){//timeStamp is title, type is downvote or upvote or played
		Dictionary<string, string> postHeader = new Dictionary<string, string>(); 

		postHeader.Add("Content-Type", "text/json");
		postHeader.Add("X-HTTP-Method-Override", "PUT");

		string url = "https://levels-db.example/information/" + timeStamp;

		url += "/" + type + ".json";

		WWW www = new WWW (url);
		
		yield return www;
		
		string result = www.text;

		// Convert JSON string to byte array
		
		// A counter that is not there yet reads "null" and counts from 0; after a failed read
		// nothing is written and the next update may run.
		int updatingNumber = 0;
		if (www.error != null || result != "null" && !int.TryParse (result, out updatingNumber)) {
			print("error in updating");
			processing = false;
			yield break;
		}

		// For example, a read of "4" writes "5", and a read of "null" writes "1".
		updatingNumber++;

		string json = string.Empty + updatingNumber;
		
		var encoding = new System.Text.UTF8Encoding();
		
		WWW request = new WWW(url, encoding.GetBytes(json), postHeader);
		
		yield return request;
		
		// Show any errors
		
		if (request.error != null)
		{
			print("error in updating");
		}
		else
		{
			// Only after a successful write are the shown counter, the stored vote and the thumb
			// scales updated, so the displayed count goes up by one without another read.
			if(type == "upvote"){
				upText.text = (int.Parse(upText.text)+1) + string.Empty; 
				onlineInfo.setVotedOnline (timeStamp, 1);

				thumbsUp.transform.localScale = thumbsScale*1.2f;
				thumbsDown.transform.localScale = thumbsScale*0.9f;
			}
			else if(type == "downvote"){
				downText.text = (int.Parse(downText.text)+1) + string.Empty; 
				onlineInfo.setVotedOnline (timeStamp, 2);

				thumbsUp.transform.localScale = thumbsScale*0.9f;
				thumbsDown.transform.localScale = thumbsScale*1.2f;
			}
			else if(type == "played"){
				if(!onlineInfo.playedWasSent(timeStamp)){
					onlineInfo.sentPlayedOnline.Add(timeStamp);
				}
			}
			saveOnlineInfo ();
		}
		processing = false;
	}

	public void increaseInfo(string type){//type should be upvote or downvote or played
		if(!processing){
			processing = true;
			StartCoroutine(increaseInfoOnline(type, currentLevel.getLevelNumber() + string.Empty));
		}
		else{
			ButtonManager.showMessageOnScreen(1, "The vote is being processed");
		}
	}

	public Level getNextOnlineLevel(){
		if (levels.Count == 0) {
			print ("no levels were found");
			return Level.getAutomatedLevel();
		}
		screenText.text = "Online";
		// Advances and wraps the saved index: with 3 levels, index 2 becomes 0. The index lives in
		// onlineInfo but reaches disk only at the next saveOnlineInfo.
		onlineInfo.currentLevelNumber = (onlineInfo.currentLevelNumber + 1)%levels.Count;

		// The counters arrive later in the background; currentLevel is returned before they are
		// shown.
		StartCoroutine (getDataFromLevel (string.Empty + levels[onlineInfo.currentLevelNumber].getLevelNumber ()));

		currentLevel = levels[onlineInfo.currentLevelNumber];

		return currentLevel;
	}

	public void voteLevel(string type){
		// A level is voted at most once: getVotedOnline returns 0 when no vote is stored, and
		// setVotedOnline uses Dictionary.Add, which throws on a key already present.
		if (onlineInfo.getVotedOnline (currentLevel.getLevelNumber () + string.Empty) == 0) {
			increaseInfo (type);
			// This save runs before the request finishes; the coroutine saves again once the vote
			// is recorded.
			saveOnlineInfo ();
		} else {
			ButtonManager.showMessageOnScreen(1, "The level was already voted");
		}
	}

	public void levelSentToFirebase(string timestamp, string level ){
		onlineInfo.addToDictOfSent (timestamp, level);
	}

	IEnumerator getDataFromLevel(string timeStamp){
		WWW request = new WWW("https://levels-db.example/information/" + timeStamp + ".json");
		yield return request;
		
		string received = request.text;
		// A level with no counters yet reads "null": no votes and no plays.
		if (received == "null") received = "0,0,0";

		// Turns {"downvote":2,"played":7,"upvote":3} into 2,7,3, so the parse below relies on the
		// keys arriving in that order with all three present.
		received = received.Replace ("{\"downvote\":", string.Empty).Replace (",\"played\":", ",").Replace (",\"upvote\":", ",").Replace ("}", string.Empty);//format is as follows {downvote,played,upvote}

		string[] counters = received.Split (new[] { ',' });

		int down = int.Parse (counters [0]);

		int up = int.Parse (counters [2]);

		int played = int.Parse (counters [1]);

		this.upText.text = string.Empty + up;
		this.downText.text = string.Empty + down;

		// The stored vote sets the highlight: 1 enlarges the up thumb, 2 enlarges the down thumb,
		// and anything else resets both.
		int vote = onlineInfo.getVotedOnline (timeStamp);
		
		if (vote == 1) {//for upvote
			this.thumbsUp.transform.localScale = this.thumbsScale * 1.2f;
			this.thumbsDown.transform.localScale = this.thumbsScale * 0.9f;
		} else if (vote == 2) {//for downvote
			this.thumbsUp.transform.localScale = this.thumbsScale * 0.9f;
			this.thumbsDown.transform.localScale = this.thumbsScale * 1.2f;
			
		} else {//for no vote
			this.thumbsUp.transform.localScale = this.thumbsScale;
			this.thumbsDown.transform.localScale = this.thumbsScale;
		}
	}

	public void saveOnlineInfo(){
		BinaryFormatter bf = new BinaryFormatter ();
		// File.Create replaces any earlier save.
		FileStream info = File.Create (savePath);

		bf.Serialize (info, onlineInfo);
		info.Close ();
	}
	
	/// <summary>
	/// onlineInfo is null until this runs, so every method that reads it relies on Start having
	/// called it first.
	/// </summary>
	public void loadOnlineInfo(){//must be called at the start !
		if (File.Exists (savePath)) {
			BinaryFormatter bf = new BinaryFormatter ();
			bf.Binder = new OnlineInfoBinder ();
			FileStream info = File.Open (savePath, FileMode.Open);
			
			try{
				onlineInfo = (OnlineLevelInfo)bf.Deserialize (info);
				
				info.Close ();
			}catch (System.Exception e){
				info.Close();
				print (e.ToString());
				onlineInfo =  new OnlineLevelInfo ();
			}
		}
		else{
			onlineInfo = new OnlineLevelInfo ();
			print ("created new online level info");
		}
		
	}
}

class OnlineInfoBinder : SerializationBinder {
	static readonly string[] allowedTypes = {
		"OnlineLevelInfo",
		"System.String",
		"System.Int32",
		"System.Collections.Generic.List`1",
		"System.Collections.Generic.Dictionary`2",
		"System.Collections.Generic.KeyValuePair`2",
		"System.Collections.Generic.GenericEqualityComparer`1",
		"System.Collections.Generic.EqualityComparer`1"
	};

	/// <summary>
	/// Accepts the exact name, a generic instantiation such as List`1[[System.String, ...]], or a
	/// nested type after '+'. Other names throw, so Deserialize fails and loadOnlineInfo falls back
	/// to new info.
	/// </summary>
	public override Type BindToType(string assemblyName, string typeName){
		foreach (string allowed in allowedTypes) {
			if (typeName == allowed || typeName.StartsWith (allowed + "[") || typeName.StartsWith (allowed + "+")) {
				return Type.GetType (typeName + ", " + assemblyName, true);
			}
		}
		throw new SerializationException ("Type not allowed: " + typeName);
	}
}

[Serializable]
class OnlineLevelInfo{
	/// <summary>
	/// Keys here are level numbers turned into strings; votedOnline maps a key to 1 for an upvote
	/// or 2 for a downvote.
	/// </summary>
	public List<string> playedOffline, sentPlayedOnline;

	public Dictionary<string,int> votedOnline;

	public Dictionary<string, string> dictOfSent;
	
	public int currentLevelNumber;

	public OnlineLevelInfo(){
		playedOffline = new List<string> ();

		sentPlayedOnline = new List<string>();

		votedOnline = new Dictionary<string, int>();

		dictOfSent = new Dictionary<string, string> ();
	}

	public bool wasPlayed(string timestamp){

		return playedOffline.Contains (timestamp);
	}

	public bool playedWasSent(string timestamp){
		return sentPlayedOnline.Contains (timestamp);
	}

	public int getVotedOnline(string timestamp){
		if(votedOnline.ContainsKey(timestamp)){
			return votedOnline[timestamp];
		}
		return 0;
	}
	
	public void setVotedOnline(string timestamp, int i){//i = 1 upvote, i = 2 downvote
		votedOnline.Add (timestamp, i);
	}

	public void finished(string timestamp){

		playedOffline.Add (timestamp);
	}

	/// <summary>
	/// The dictionary is recreated if null. The first level stored under a timestamp is kept, and a
	/// repeat only logs.
	/// </summary>
	public void addToDictOfSent(string timestamp, string level){
		if(dictOfSent == null){
			dictOfSent = new Dictionary<string, string>();
		}
		if(!dictOfSent.ContainsKey(timestamp)){
			dictOfSent.Add (timestamp, level);
		}
		else{
			Debug.Log("The timestamp is already in the list");
		}
	}
}
