/*
 * Holds the parsed content of one comic cutscene: an optional sound group name and a list of
 * images. Each image stores one entry per element in parallel lists, so index i in every list
 * describes the same element.
 */
using DarkTonic.MasterAudio;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ComicCutsceneData
{
    public class ByImage
    {
        public List<Type> types = new List<Type>();
        public List<string> names = new List<string>();
        public List<string> texts = new List<string>();
        public List<float> inTimes = new List<float>();
        public List<float> outTimes = new List<float>();
        public List<int> fontSizes = new List<int>();
        public List<int> maxCharacterPerRow = new List<int>();
        public List<Vector2> anchors = new List<Vector2>();
        public List<Vector2> pivots = new List<Vector2>();
        /// <summary>
        /// Null when the element has no leg; otherwise the point the speech bubble leg is aimed at.
        /// </summary>
        public List<Vector2?> legAnchors = new List<Vector2?>();
    }

    public enum Type
    {
		Text,
		Prefab
    }

	public string sound;
    public List<ByImage> byImages = new List<ByImage>();
}
