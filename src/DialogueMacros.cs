/*
 * Expands shorthand markup in a dialogue line into full tags. "[…]" is first turned into "[...]"
 * so that both forms become four WAIT-separated dots.
 */
using System;
using UnityEngine;


internal class DialogueMacros
{
    internal static string ReplaceMacros(string plainLine)
    {
        return plainLine
            .Replace("[…]", "[...]")
            .Replace("[...]", "[WAIT 500].[WAIT 500].[WAIT 500].[WAIT 500]")
            .Replace("[*", "[WAIT")
            .Replace("[♪", "[AUDIO")
            .Replace("[→", "[AUTO")
            .Replace("[♥", "[HEART")

            .Replace("[D.QUEEN]", "[I_OP][COLOR #d7c5e9]")
            .Replace("[º]", "[COLOR #1cd4d4]" + "º" + "[COLOR white]")
            ;
    }
}
