using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

[System.Serializable]
public class MinigameBarHandler
{
	/// <summary>
	/// Bár változásakor, ennyi ideig villog változik a bár
	/// </summary>
	private float bartime = 0.0f;
	/// <summary>
	/// Barok, máshonnan is kell majd elérnem
	/// </summary>
	public List<Slider> barSliders = new List<Slider> ();
	public List<Text> barTexts = new List<Text>();
	public List<Image> barIcons = new List<Image>();

	private int[] barvalues = new int[3];
	public int[] barmaxvalues = new int[3];
	
	/// <summary>
	/// Mennyi időt flashel tetszőlegesen a kijelző ahhoz, hogy fel lehessen mérni a tényleges változást
	/// </summary>
	private float barflashtime = 2.0f;
	
	/// <summary>
	/// Bar changed, barfreq szerint változik alpha
	/// </summary>
	private float barfreq = 15.0f;
	
	/// <summary>
	/// melyik barünk villog éppen
	/// </summary>
	private int barv = -1;
	
	/// <summary>
	/// hogy halványodjon,de ne tűnjön el teljesen
	/// </summary>
	private float minalpha = 0.25f;
	
	/// <summary>
	/// The resource type is used as the bar index, so only types 0 to 2 fit. v is a delta added to
	/// the stored value. In Rescue the other two bars are hidden; bar 1 hides bars 2 and 0.
	/// </summary>
	public void change_bar_value(WRResource.Type t, int v)
	{
		barv = (int)t;
		
		if(Minigame.instance != null && Minigame.instance is RescueGame)
		{
			var x = barSliders[(barv + 1) % 3].transform.parent.GetComponent<CanvasGroup>();
			x.alpha = 0.0f;
			
			x = barSliders[(barv + 2) % 3].transform.parent.GetComponent<CanvasGroup>();
			x.alpha = 0.0f;
		}
		
		barvalues[barv] += v;
		
		bartime = barflashtime;
		
		set_bars();
	}

	public void update_bars()
	{
		if(barv != -1)
		{
			var x = barSliders[barv].transform.parent.GetComponent<CanvasGroup>();

			bartime -= GameEngine.DT;
			
			if(bartime > 0.0f)
			{
				// f runs from 0 to 1, so alpha swings between minalpha 0.25 and 1, about 2.4 times
				// a second at barfreq 15.
				float f = (Mathf.Sin(Time.time * barfreq) + 1.0f) / 2.0f;
				x.alpha = minalpha + f * (1.0f  - minalpha);
			}else{
				barv = -1;
			}
		}else{
			foreach(Slider slider in barSliders)
			{
				var x = slider.transform.parent.GetComponent<CanvasGroup>();
				
				// After a flash, Rescue bars fade out at 3 per second, about a third of a second
				// from full; other bars fade back in.
				if(Minigame.instance != null && Minigame.instance is RescueGame)
				{					
					x.alpha -= 3.0f * GameEngine.DT;
					if(x.alpha < 0.0f)
						x.alpha = 0.0f;
				}else{
					x.alpha += 3.0f * GameEngine.DT;
					if(x.alpha > 1.0f)
						x.alpha = 1.0f;
				}
			}
		}
	}

	public void set_bars()
	{
		for(int i = 0 ; i < 3 ; i++)
		{
			// A max of 0 shows an empty slider instead of dividing by zero; otherwise 30 of 120
			// gives 0.25. The text shows the raw value.
			if(barmaxvalues[i] == 0)
		    {
				barSliders[i].value = 0;
			}else{
				barSliders[i].value = (float)barvalues[i] / (float)barmaxvalues[i];
			}
			
			barTexts[i].text = barvalues[i].ToString();
		}
	}
}
