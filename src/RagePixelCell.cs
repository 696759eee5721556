/*
 * Serializable sprite cell with key, UV rectangle and delay. Its undo history is not serialized,
 * and both methods create it when null.
 */
using System;
using UnityEngine;
using System.Collections;

[Serializable()]
public class RagePixelCell {
	[NonSerialized]
	public System.Collections.ArrayList undoHistory = null;
	public int key;
	public Rect uv;
	public int delay;
	
	public void ClearUndoHistory(){
		if(undoHistory == null){
			undoHistory = new System.Collections.ArrayList();
			return;
		}
		
		undoHistory.Clear();
	}
	
	public ArrayList GetUndoHistory(){
		if(undoHistory == null){
			undoHistory = new System.Collections.ArrayList();
		}
		return undoHistory;
	}
}
