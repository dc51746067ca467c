/*
 * Turns text into a made-up water speech and colors it for display. Both public methods walk the
 * string with ForeachCharacter, which flags everything from '[' to the next ']' as a command so
 * tag text passes through unchanged. Translate marks each letter with '$', swaps marked letters
 * using conversionMap, and adds 'º' after each swapped letter. Colorize wraps each run of
 * non-space characters in a [COLOR ...] tag, taking colors from the list in turn.
 */
using System.Collections.Generic;
using System;

public class WaterSpeechTranslator
{
    List<string> colors = new List<string>() { "#1cd4d4", "#BFFCFB", "#009D9D", "#23aaff"};
    Dictionary<string, string> conversionMap = new Dictionary<string, string>() {
        // Vowels
        {"E", "U"},
        {"T", "B"},
        {"A", "O"},
        {"O", "BU"}, {"I", "BO"},
        // Consonants
        {"N", "L"},
        {"S", "BL"},
        {"R", "LB"},
        {"H", "BB"},
        {"D", "LL"},
        {"L", "BBL"},
        {"U", "BLU"},
        {"C", "BLB"},
        {"M", "BLL"},
        {"F", "LBL"},
        {"Y", "BUB"},
        {"W", "LLB"},
        {"G", "LLL"},
        {"P", "LBB"},
        {"B", "BBB"},
        {"V", "BLLB"},
        {"K", "BLBL"},
        {"X", "LBLB"},
        {"Q", "BBBL"},
        {"J", "BLLL"},
        {"Z", "BBLL"},
    };

    public string Translate(string input){
        // Mark letters that should be converted with a leading $
        var output = "";
        // Each plain letter becomes '$' plus the letter, so later replacements only touch letters
        // and never command text or symbols.
        ForeachCharacter(input, (bool isCommand, char character) => {
            // If is a command, dont translate
            if(isCommand){
                output += character + "";
                return;
            }
            // Handle other cases
            else if(!char.IsLetter(character)){
                output += character + "";
                return;
            }
            else {
                // Accented letters are marked as their plain letter, which has a mapping.
                output += "$" + character.ToString().RemoveDiacritics();
            }
        });

        // Do convertions
        foreach (var key in conversionMap.Keys){
            // A replacement never contains '$', so a swapped letter cannot match another key and
            // the dictionary's order does not matter. Example: "hi" becomes "$h$i", then "bbºboº".
            output = output.Replace("$"+key.ToUpper(), conversionMap[key].ToTitleCase()+"º");
            output = output.Replace("$"+key.ToLower(), conversionMap[key].ToLower()+"º");
        }
            
        // Drop the marker before spaces
        output = output.Replace("º ", " ");
            
        // End
        return output;
    }

    public string Colorize(string input){
        var output = "";

        int colorIndex = 0;
        bool shouldChangeColor = true;
        ForeachCharacter(input, (bool isCommand, char character) => {
            // The color index moves on with every colored character, not every word. Example: in
            // "ab cd", "ab" gets #1cd4d4 and "cd" starts at index 2, #009D9D.
            var color = colors[colorIndex];
            // Only spaces start a new color tag. A command inside a word is copied through without
            // one.
            if(isCommand || isSpace(character)){
                output += character+"";

                // Space
                if(isSpace(character))
                    shouldChangeColor = true;
                return;
            } else {
                if(shouldChangeColor){
                    shouldChangeColor = false;
                    output += $"[COLOR {color}]";
                }
                output += character+"";

                colorIndex = (colorIndex+1) % colors.Count;
            }
        });
        // Sets the color back to white after the text.
        output += "[COLOR white]";
        return output;
    }

    private bool isSpace(char character){
        return character == ' ';
    }

    /// <summary>
    /// '[' raises the flag before the callback and ']' clears it after, so both brackets count as
    /// part of the command. Brackets are not nested, and the first ']' ends the command.
    /// </summary>
    private void ForeachCharacter(string input, Action<bool, char> p){
        bool isCommand = false;
        foreach (var ch in input.ToCharArray()){
            if(ch == '[') isCommand = true;

            p(isCommand, ch);
            
            if(ch == ']') isCommand = false;
        }
    }
}
