/*
 * Word-wraps a TextMesh to a world-space width: setting Text or Width rewraps the current text,
 * and a Width of 0 leaves lines unwrapped.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(TextMesh))]
public class WordWrapTextMesh : MonoBehaviour
{
	void Start()
	{

	}
	
	void Update()
	{
	
	}
	public string Text
	{
		get
		{
			return GetComponent<TextMesh> ().text;
		}
		set
		{
			GetComponent<TextMesh> ().text = value;
			
			if(!string.IsNullOrEmpty(value))
				FitToWidth(Width);
		}
	}
	
	private float _Width = 0;
	
	public float Width
	{
		get
		{
			return _Width;
		}
		set
		{
			_Width= value;
			
			if(!string.IsNullOrEmpty(GetComponent<TextMesh>().text))
				FitToWidth(value);
		}
	}
	
	public void FitToWidth(float wantedWidth)
	{
		TextMesh curTextMesh = GetComponent<TextMesh> ();
		string oldMessage = curTextMesh.text; //Save old message
		curTextMesh.text = string.Empty; //Start with Empty string
		
		// Existing line breaks are kept; each line is wrapped on its own and lines are
		// separated by a newline.
		string[] Lines = oldMessage.Split (new char[]{'\n'});
		for(int l = 0; l < Lines.Length; l++)
		{
			curTextMesh.text += wrapLine(Lines[l], wantedWidth);
			if(l < Lines.Length - 1)
				curTextMesh.text += "\n";
		}
	}
	
	private string wrapLine(string s, float w)
	{
		if(w == 0 || s.Length <= 0)
			return s;
		
		TextMesh curTextMesh = GetComponent<TextMesh> ();
		
		Dictionary <char, float> widthCache = new Dictionary<char, float>();
		
		char c;
		char[] charArray = s.ToCharArray();
		
		float charWidth = 0;
		float tempW = 0;
		float lineW = 0;
		string wordChunk = string.Empty;
		
		string returnValue = string.Empty;
		string oldMessage = curTextMesh.text; //Save old message
		
		for(int i = 0; i < charArray.Length;i++)
		{
			c = charArray[i];
			
			if(widthCache.ContainsKey(c))
			{
				charWidth = widthCache[c];
			}else{
				// Measures a character by briefly making it the whole mesh text and reading the
				// renderer's width. The cache limits this to one measurement per character per
				// call, and the saved text is restored at the end.
				curTextMesh.text = string.Empty + c;
				charWidth = this.renderer.bounds.size.x;
				
				widthCache.Add(c, charWidth);
			}
				
			//Last Word
			if (c == ' ' || i == charArray.Length-1) 
			{	
				if(c != ' ')
				{
					wordChunk += c.ToString();
					tempW += charWidth;
				}

				// A word carries its leading space, which becomes the line break when the word
				// does not fit. Example: at width 10 with 1-wide characters, "aaaa bbbb cc"
				// becomes "aaaa bbbb" and then "cc".
				if(lineW + tempW < w) 
				{
					lineW += tempW;
					returnValue += wordChunk;
				} else {
					lineW = tempW;
					returnValue += wordChunk.Replace(" ", "\n");
				}
					
				wordChunk = string.Empty;
				tempW = 0;
			}
			wordChunk += c.ToString();
			tempW+= charWidth;
		} 

		curTextMesh.text = oldMessage;
		
		return returnValue;
	}
}
