/*
 * Runs a line-by-line typing game over the lines of a text asset. NewLine splits the next line
 * into tokens, and each typed key appends the next token of that line instead of the key's own
 * character; once the line runs out, the raw input is appended instead. Enter compares the number
 * of typed tokens with the line's token count, and Backspace removes the last token. Start must
 * run before the first NewLine, which Update calls when the newLine flag is set.
 */
using UnityEngine;
using System.Collections.Generic;

public class HackingMinigame : MonoBehaviour {
    public TextAsset txt;
    public bool newLine;
    /// <summary>
    /// Set in Start to the number of pieces the text splits into on '\n'.
    /// </summary>
    public int lineCnt;
    /// <summary>
    /// Index of the next line NewLine will use.
    /// </summary>
    int newLineIdx;
    private string completedTxt;
    private string currLine;
    /// <summary>
    /// Number of tokens typed so far. typeText and RemoveText keep it equal to typedWords.Count,
    /// and RemoveText and DisplayText rely on that when they index the list.
    /// </summary>
    private int currW;
    /// <summary>
    /// Token count of the current line, which checkIfCorrect compares against.
    /// </summary>
    private int currLineCount;
    

    string[] lines;

    //to make sure we split the words well
    public char[] chars = new char[] {'{', '}', ',', '.', '(', ')', ';', '[', ']', '+', '-', '*', '/', ' ', '"', '!', '=', '<', '>'};

    List<string> sourceWords;
    List<string> typedWords;

    // Use this for initialization
    void Start() {
        typedWords = new List<string>();
        sourceWords = new List<string>();
        lines = txt.ToString().Split('\n');
        lineCnt = lines.Length;
        Debug.Log("Line Count: " + lineCnt);
    }

    private void Update() {
        // The flag is cleared after one call, so setting it loads exactly one line.
        if (newLine) {
            NewLine();
            newLine = false;
        }

        if (Input.anyKeyDown) {
            if (Input.GetKeyDown( KeyCode.Return ))
            {
                checkIfCorrect();
            }
            else
            {
                // Space and Backspace add nothing here; Backspace is handled just below.
                if (Input.anyKeyDown && !Input.GetKeyDown(KeyCode.Space) && !Input.GetKeyDown(KeyCode.Backspace)) {
                    typeText(Input.inputString);
                }
                if (Input.GetKeyDown(KeyCode.Backspace)) {
                    RemoveText();
                }
            }
            DisplayText();
        }
    }
    #region Typing Minigame
    void typeText(string keyDown) {
        // While tokens remain, the next source token is copied, so any key advances by one whole
        // token such as "if" or "(".
        if (typedWords.Count < sourceWords.Count) {
            typedWords.Add(sourceWords[currW]);
        }
        else {
            typedWords.Add(keyDown);
        }
        currW++;

    }
    void RemoveText() {
        if (currW > 0) {
            currW--;
            typedWords.RemoveAt(currW);
        }

    }
    void checkIfCorrect()
    {
        // Only the count is compared. Typed tokens come from the source line, so typing as many
        // tokens as the line has passes.
        if (currW == currLineCount)
        {
            Debug.Log("CORRECT!!");
            NewLine();
            typedWords.Clear();
            currW = 0;

        }
        else
        {
            Debug.Log("ERROR!!");
            typedWords.Clear();
            currW = 0;
        }
    }
    void DisplayText()
    {
        currLine = string.Empty;
        for (int i = 0; i < currW; i++)
        {
            currLine += typedWords[i];
        }
        Debug.Log(currLine);
    }
    void NewLine()
    {
        string line;

        // Past the last line, the index restarts at 0 and the first line is reused.
        if (newLineIdx >= lineCnt)
        {
            Debug.Log("End of txt reached.");
			newLineIdx = 0;
			line = lines[newLineIdx];
        }
        else
        {
            line = lines[newLineIdx];
            Debug.Log("Current Line: " + line);
            newLineIdx++;
        }

        sourceWords = SplitAndKeepDelimiters(line, chars);
        currLineCount = sourceWords.Count;
    }

    /// <summary>
    /// Splits the string, but doesn't delete the delimiters.
    /// </summary>
    /// <param name="s"></param>
    /// <param name="delimiters"></param>
    /// <returns></returns>
    public static List<string> SplitAndKeepDelimiters(string s, char[] delimiters)
    {
        // Each delimiter becomes its own one-character token, so "f(x);" gives "f", "(", "x", ")",
        // ";". Consecutive delimiters add no empty tokens, and a null or empty string gives an
        // empty list.
        List<string> split = new List<string>();
        if (!string.IsNullOrEmpty(s))
        {
            //The next item to parse starts at zero chars
            int itemStart = 0;
            do
            {
                //Find the next delimiters
                int pos = s.IndexOfAny(delimiters, itemStart);
                //Delimiters foudn
                if (pos >= 0)
                {
                    //If the item has at least 1 char
                    if (pos > itemStart)
                    {
                        split.Add(s.Substring(itemStart, pos - itemStart));
                    }
                    //Add the delimiters to the item
                    split.Add(new string(s[pos], 1));
                    // The loop stops once this reaches the end, so a trailing delimiter leaves no
                    // empty final token.
                    itemStart = pos + 1;
                }
                else
                {
                    //Last item
                    split.Add(s.Substring(itemStart, s.Length - itemStart));
                    break;
                }
            } while (itemStart < s.Length);
        }
        return split;
    }
    #endregion
}
