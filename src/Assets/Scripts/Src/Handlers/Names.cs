/*
 * Builds random names from syllables cut out of two name lists loaded from Resources. Initialise
 * must run before GetRandomName: each name's first syllable goes to a shared start list and its
 * later ones to a male or female end list. GetRandomName joins a start and an end syllable,
 * sometimes stretches the end, breaks up doubled vowels and capitalizes the result.
 */
using System.Collections.Generic;
using Cat.Localization;
using UnityEngine;

public class NamesHandler : MonoBehaviour
{
    List<string> availableStartSyllabes = new List<string>();
    List<string> availableMaleSyllabes = new List<string>();
    List<string> availableFemaleSyllabes = new List<string>();
    
    public void Initialise()
    {
        LoadNames();
    }

    void LoadNames()
    {
        LoadSyllabes("Localization/names_male", ref availableStartSyllabes, ref availableMaleSyllabes);
        LoadSyllabes("Localization/names_female", ref availableStartSyllabes, ref availableFemaleSyllabes);
    }

    /// <summary>
    /// Cuts each lowercased line after every vowel, e.g. "marco" gives start "ma" and end "rco";
    /// letters after the last vowel, like the "m" of "tom", are dropped.
    /// </summary>
    void LoadSyllabes(string fileName, ref List<string> startSyllabes, ref List<string> endSyllabes)
    {
        string fileContent = (Resources.Load(fileName) as TextAsset).text;
        string[] nameStrings = fileContent.Split('\n');
        foreach (var nameString in nameStrings)
        {
            if (!string.IsNullOrEmpty(nameString))
            {
                var trimmedName = nameString.Trim();
                trimmedName = trimmedName.ToLower();
                int iLastVowel = 0;
                int iLetter = 0;
                int iSyllabe = 0;
                foreach (var c in trimmedName)
                {
                    iLetter++;
                    switch (c)
                    {
                        case 'a':
                        case 'e':
                        case 'i':
                        case 'o':
                        case 'u':
                            var syllabe = trimmedName.Substring(iLastVowel, iLetter - iLastVowel);
                            if (iSyllabe == 0)
                            {
                                startSyllabes.Add(syllabe);
                            }
                            else
                            {
                                endSyllabes.Add(syllabe);
                            }

                            iSyllabe++;
                            iLastVowel = iLetter;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
    }

    static List<char> vowels = new List<char>() {'a', 'e', 'i', 'o', 'u'};
    static List<string> interChars = new List<string>() {"p", "r", "l"};

    public string GetRandomName(bool male)
    {
        var startName = availableStartSyllabes.ChooseOne(false);
        var endSyllabes = male ? availableMaleSyllabes : availableFemaleSyllabes;
        var endName = endSyllabes.ChooseOne(false);
        var fullName = startName + endName;
        // Each branch makes its own 0.1 roll: a two-letter end like "ro" may become "rro";
        // otherwise a two-letter full name gets a second end syllable; the last branch, repeating
        // the end, runs only after both earlier rolls fail.
        if (endName.Length == 2 && CRandom.I.RollCosmetic(0.1f))
        {
            endName = $"{endName[0]}{endName}";
        }
        else if (fullName.Length == 2 || endName.Length >= 2 && CRandom.I.RollCosmetic(0.1f))
        {
            endName += endSyllabes.ChooseOne(false);
        }
        else if (endName.Length >= 2 && CRandom.I.RollCosmetic(0.1f))
        {
            endName += endName;
        }

        fullName = startName + endName;

        // Inserts p, r or l between two equal vowels, e.g. "maa" becomes "mara"; the bound is
        // reread each pass, so the inserted letter is checked against the next one.
        for (int i = 0; i < fullName.Length - 1; i++)
        {
            if (vowels.Contains(fullName[i]) && fullName[i] == fullName[i + 1])
            {
                fullName = fullName.Insert(i + 1, interChars.ChooseOne(false));
            }
        }
        
        fullName = fullName.CapitalizeWords();

        return fullName;
    }
}
