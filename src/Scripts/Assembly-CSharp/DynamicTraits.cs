/*
 * Holds a list of parameterized traits, each with a remaining turn count or a flag saying it lasts
 * forever. The JSON property saves and loads this list through JsonUtility. Tick advances every
 * pair by one turn and removes the pairs that have expired.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DynamicTraits
{
    public List<TraitPair> Pairs = new List<TraitPair>();

    [Serializable]
    public class TraitPair
    {
        public ParameterizedTrait ptr;

        public int turnsLeft;
        public bool lastsForever;
        /// <summary>
        /// This field is missing from the JSON form, so every pair loaded from JSON starts again at
        /// 0.
        /// </summary>
        public int turnsElapsed; // this doesn't get serialized for building dynamic traits - it gets always refreshed

        public TraitPair(ParameterizedTrait ptr, int duration)
        {
            this.ptr = ptr;
            this.turnsLeft = duration;
            // A duration of 0 means the trait never expires.
            this.lastsForever = (duration == 0);
        }

        public TraitPair(ParameterizedTrait ptr, int turnsLeft, bool lastsForever)
        {
            this.ptr = ptr;
            this.turnsLeft = turnsLeft;
            this.lastsForever = lastsForever;
        }
    }

    [Serializable]
    public class JSONRepresentation
    {
        public PairJSONRepresentation[] pairs;
    }

    [Serializable]
    public class PairJSONRepresentation
    {
        public int traitID;
        public int[] pars;
        public int turnsLeft;
        public bool lastsForever;
    }

    public string JSON
    {
        get
        {
            JSONRepresentation json_repr = new JSONRepresentation();
            List<PairJSONRepresentation> pairs = new List<PairJSONRepresentation>();

            for (int i = 0; i < this.Pairs.Count; i++)
            {
                // Pairs whose trait is null are logged and left out of the saved JSON, so they do
                // not survive a round trip.
                if (this.Pairs[i].ptr.trait == null)
                    Debug.LogError("Could not find trait, skipping");
                else
                {
                    pairs.Add(new PairJSONRepresentation()
                    {
                        lastsForever = this.Pairs[i].lastsForever,
                        traitID = this.Pairs[i].ptr.trait.ID,
                        pars = this.Pairs[i].ptr.parameters,
                        turnsLeft = this.Pairs[i].turnsLeft,
                    });
                 }
            }

            json_repr.pairs = pairs.ToArray();
            return JsonUtility.ToJson(json_repr);
        }

        set
        {
            // Assigning this property always replaces the existing pairs, and an empty string
            // leaves the list empty.
            this.Pairs = new List<TraitPair>();

            if (value == "") return;

            JSONRepresentation json_repr = JsonUtility.FromJson<JSONRepresentation>(value);

            foreach (PairJSONRepresentation pair_json_repr in json_repr.pairs)
            {
                // The trait is looked up by its saved ID through Game.I.traitsHandler, so the
                // traits handler must be ready before this is set.
                ParameterizedTrait ptr = new ParameterizedTrait(Game.I.traitsHandler.GetTraitByID(pair_json_repr.traitID), pair_json_repr.pars);

                TraitPair dyn_trait = new TraitPair(ptr, pair_json_repr.turnsLeft, pair_json_repr.lastsForever);
                this.Pairs.Add(dyn_trait);
            }
        }
    }

    public void Clear()
    {
        this.Pairs.Clear();
    }

    public void Add(ParameterizedTrait pTrait, int duration = 0)
    {
        // An existing matching trait is removed first, so adding it again replaces its duration
        // instead of creating a duplicate.
        this.Remove(pTrait);

        TraitPair newTraitPair = new TraitPair(pTrait, duration);

        this.Pairs.Add(newTraitPair);
    }

    public void Remove(ParameterizedTrait pTrait)
    {
        this.Pairs.RemoveWhere(x => x.ptr.Match(pTrait));
    }

    public void Tick()
    {
        List<ParameterizedTrait> to_remove = new List<ParameterizedTrait>();

        foreach (TraitPair trait_pair in this.Pairs)
        {
            trait_pair.turnsElapsed++;

            if (!trait_pair.lastsForever)
            {
                // Expiry happens when the count reaches exactly 0. For example, a duration of 3
                // drops to 2, then 1, then 0, and the trait is removed on the third tick.
                trait_pair.turnsLeft--;

                if (trait_pair.turnsLeft == 0)
                    to_remove.Add(trait_pair.ptr);
            }
        }

        // Removal is done after the loop so that Pairs is not changed while it is being iterated.
        foreach (ParameterizedTrait trait in to_remove)
        {
            this.Remove(trait);
        }
    }

    public bool Any()
    {
        return this.Pairs.Count > 0;
    }
}
