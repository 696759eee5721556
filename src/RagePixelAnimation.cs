/*
 * Serializable named animation: a playback mode over frames startIndex to endIndex.
 */
using UnityEngine;
using System;

[Serializable()]
public class RagePixelAnimation {
	public string name;
	public RagePixelSprite.AnimationMode mode;
	public int startIndex, endIndex;
}
