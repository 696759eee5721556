/*
 * Builds and reads a pipe-separated save string. Put appends values and Get returns the text. Load
 * splits a string, and LoadInt, LoadBool and LoadString each return the next field in write order;
 * booleans are stored as 1 or 0.
 */
using System;
using UnityEngine;
public class SaveData {
	private string[] bits;
	private int index;
	private string sd;

public SaveData() {
}
	public static SaveData New {get {
		return new SaveData();
	}}
	public static SaveData Load(string dat) {
		SaveData data=new SaveData();
		data.bits=dat.Split('|');
		data.index=0;
		return data;
	}
	public SaveData Put(string b) {
		if(sd==null)
			sd=b;
		else
			sd=sd+"|"+b;
		return this;
	}
	public SaveData Put(int b) {
		return Put(b.ToString());
	}
	public SaveData Put(bool b) {
		return Put(b?1:0);
	}

	public string Get() {
		return sd??string.Empty;
	}

	public bool LoadBool {get {
		return int.Parse(bits[index++])==1;
	}}
	public int LoadInt {get {
		return int.Parse(bits[index++]);
	}}
	public string LoadString {get {
		return bits[index++];
	}}
}
