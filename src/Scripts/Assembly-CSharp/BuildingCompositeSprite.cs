/*
 * Builds a building's layered sprite from a BuildingDefinition and switches which layer groups are
 * visible as the building changes state. LoadDefinition resets the CompositeSprite, then fills it
 * in one of two ways: from the definition's authored Pieces via GenerateFromPieces, or by parsing
 * the names of sprites loaded from Resources. Both paths tag each layer with a one-letter group,
 * and the Show*Group methods pick which groups to show by those same letters. A variation seed
 * chooses among alternative layers, so the same seed gives the same look. The remaining methods
 * pass material, animation and tick-speed changes to the CompositeSprite.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;


public class BuildingCompositeSprite : GameVisualElement
{
    public CompositeSprite compositeSprite;

    public BuildingDefinition currentDef;

    public void LoadDefinition(BuildingDefinition bDef, bool isUI, bool isInCreatorMode = false, int variationSeed = 0)
    {
        // Reloading the same definition is skipped to avoid rebuilding identical layers, but
        // creator mode always rebuilds so edits show up.
        if (currentDef == bDef && !isInCreatorMode)
        {
            return;
        }

        if(compositeSprite == null)
        {
            compositeSprite = this.GetOrAddComponent<CompositeSprite>();
        }
        // Every load starts from an empty composite, including loads with a null definition, which
        // leave no layers.
        compositeSprite.Initialise(isUI);
        compositeSprite.Cleanup();


        if (ObjectUtils.IsNull(bDef))
        {
            currentDef = null;
            return;
        }
        currentDef = bDef;

        if (currentDef.UsePieces && !isInCreatorMode)
        {
            GenerateFromPieces(false, variationSeed);
            return;
        }

        string tag = bDef.name;
        Sprite[] sprs = bDef.sprites;
        // The loaded array is stored back on the definition, so later loads of that definition
        // skip the Resources lookup.
        if (bDef.sprites == null)
        {
            bDef.sprites = Resources.LoadAll<Sprite>("BuildingSprites/" + tag + "/");
            sprs = bDef.sprites;
        }
        List<SpriteLayerData> unrandomisedLayers = new List<SpriteLayerData>();
        foreach (Sprite s in sprs)
        {
            if (s == null)
                continue;

            // Sprite names are parsed as up to three underscore-separated parts. For example,
            // "2V1_A3_W" gives layer 2, not flat, variation 1, group "A", frame 3, and
            // wind-affected.
            string[] substrs = s.name.Split('_');

            string layerstuff = substrs[0];
            int layerIndex = 0;
            try
            {
                // A name whose first character is not a digit is skipped rather than turned into a
                // layer.
                layerIndex = int.Parse(layerstuff.Substring(0, 1));
            }
            catch (System.Exception)
            {
                continue;
            }

            bool flat = !layerstuff.Substring(1, 1).Equals("V");
            bool background = layerstuff.Substring(1, 1).Equals("B");

            int variation = 0;
            if (layerstuff.Length > 2)
                variation = int.Parse(layerstuff.Substring(2, 1));


            string animGroup = "";
            int animIndex = 0;

            if (substrs.Length > 1)
            {
                string secondPart = substrs[1];
                animGroup = secondPart.Substring(0, 1);
                if (secondPart.Length > 1)
                    animIndex = int.Parse(secondPart.Substring(1, 1));
            }

            string lastPart = "";
            if (substrs.Length > 2)
                lastPart = substrs[2];

            // Sprites with the same layer index, group and variation are merged into one layer,
            // with each sprite becoming one of its frames.
            SpriteLayerData ld = unrandomisedLayers.FirstOrDefault(lData => lData.index == layerIndex && lData.animGroup.Equals(animGroup) && lData.variation == variation);
            if (ld == null)
            {
                ld = new SpriteLayerData();
                unrandomisedLayers.Add(ld);
            }

            ld.animGroup = animGroup;
            ld.index = layerIndex;
            ld.flat = flat;

            ld.pxDepth = layerIndex;
            // Any second character other than "V" makes the layer flat, so a "B" layer is also
            // flat, and both branches give the same depth. For example, "3B" gives a depth of -15,
            // while "3V" keeps a depth of 3.
            if (background)
            {
                ld.pxDepth = -layerIndex * 5;
            }

            if (flat)
            {
                ld.pxDepth = -layerIndex * 5;
            }

            ld.variation = variation;

            if (substrs.Length > 1)
            {
                ld.animGroup = animGroup;

                // The frame list is padded with nulls so that each frame lands at its own index
                // whatever order the sprites load in. For example, frame 2 arriving first gives
                // [null, null, sprite].
                while (ld.sprites.Count <= animIndex)
                {
                    ld.sprites.Add(null);
                }

                ld.sprites[animIndex] = s;
            }
            else
            {

                ld.sprites.Add(s);
            }

            if (lastPart.Equals("W"))
            {
                ld.windy = true;
            }
            else if (lastPart.Equals("shade"))
            {
                // Shade layers get a fixed depth of -10 and are moved to the ungrouped group.
                ld.shade = true;
                ld.pxDepth = -10;
                ld.animGroup = "";
            }
        }

        List<SpriteLayerData> randomisedLayers = new List<SpriteLayerData>();
        foreach (var lData in unrandomisedLayers)
        {
            var check = lData;
            // Alternative variations of the same layer are grouped together, and only the first
            // member of each group seen here adds an entry. That entry is chosen as variationSeed
            // % count, so seed 5 with 3 variations picks index 2.
            var variations = unrandomisedLayers.LWhere(ld => ld.IsSameOrVariationOf(check));
            bool alreadyAdded = false;
            foreach (var ld in randomisedLayers)
            {
                if (ld.IsSameOrVariationOf(check))
                {
                    alreadyAdded = true;
                    break;
                }
            }
            if (!alreadyAdded)
            {
                int rndIndex = (variationSeed) % variations.Count;
                var selectedVariation = variations[rndIndex];
                randomisedLayers.Add(selectedVariation);
            }
        }

        compositeSprite.AddLayers(randomisedLayers);

        SetTickSpeed(bDef.ActualTickSpeed);
    }

    public void ShowActiveGroup()
    {
        // Showing "B" hides every other group first, and the second call adds the state group on
        // top without hiding "B".
        ShowGroup("B");
        ShowGroup("A", false);
    }

    public void ShowRipeGroup()
    {
        ShowGroup("B");
        ShowGroup("R", false);
    }

    public void ShowInactiveGroup(Building b = null)
    {
        ShowGroup("B");
        // Planted buildings keep showing their active art while inactive, unless the building
        // passed in reports a depleted cap.
        if (currentDef.IsPlanted)
        {
            if (b != null && b.HasDepletedCap)
            {
                ShowGroup("I", false);
            }
            else
            {
                ShowGroup("A", false);
            }
        }
        else
        {
            ShowGroup("I", false);
        }
    }

    public void ShowWIPGroup(Building b)
    {
        // The fraction of build stages done picks the growth art. For example, stage 2 of 4 gives
        // 0.5, which shows "K" if that group exists and otherwise falls back to "W".
        float predone = b.CurrentBuildingStage * 1f / (b.MaxBuildingStage * 1f);
        if (b.definition.IsPlanted)
        {
            if (predone < 0.33f)
            {
                ShowGroup("W");
            }
            else if (predone < 0.66f)
            {
                //if we have 2 alternatives always show the second one for cuteness
                ShowGroup(HasGroup("K") ? "K" : "W");
            }
            else
            {
                ShowGroup(HasGroup("L") ? "L" : "W");
            }
        }
        else
        {
            ShowGroup("W");
        }
    }

    public void ShowDisabledGroup()
    {
        ShowGroup("X");
    }

    public void ShowGroup(string groupTag, bool hideOthers = true)
    {
        compositeSprite.ShowGroup(groupTag, hideOthers);
    }

    public bool HasGroup(string groupTag)
    {
        return compositeSprite.HasGroup(groupTag);
    }

    public void EnableAnim(bool choice, bool isUI = false)
    {
        compositeSprite.EnableAnim(choice, isUI);
    }

    public void SetTickSpeed(float speed)
    {
        compositeSprite.SetTickSpeed(speed);
    }

    public void SetMaterial(Material material)
    {
        compositeSprite.SetMaterial(material);
    }

    public bool IsSetup()
    {
        return compositeSprite != null;
    }

    public void Pulse(PulseType pulseType)
    {
        // One pulse coroutine is started for each layer's renderer, all using the same colour.
        foreach (SpriteLayer sl in compositeSprite.spriteLayers)
            StartCoroutine(PulseMaterialCO(sl.sr, ColorHelper.PulseToColor(pulseType)));
    }

    public void SetBaseMaterial(Color recolor = new Color())
    {
        compositeSprite.RefreshBaseMaterial(recolor);
    }

    public void SetBlackMaterial()
    {
        var bMat = Game.I.materialHelper.GetPulseMaterial(PulseColor.BLACK);
        SetMaterial(bMat);
    }

    public void SetGrayMaterial()
    {
        var material = Game.I.materialHelper.GetPulseMaterial(PulseColor.GRAY);
        SetMaterial(material);
    }

    public void SetOutlineMaterial(PulseColor pulseColor)
    {
        var bMat = Game.I.materialHelper.GetUIMaterial(pulseColor);
        SetMaterial(bMat);
    }

    public void Cleanup()
    {
        if (compositeSprite != null)
            compositeSprite.Cleanup();
    }

    // reason for this is because the editor embeds actual prefabs that are members of CompositeSprite
    // like the shadow and glow layers

    // this also destroys the components where the stuff is actually set when the components are created (like SpriteLayer)

    // this should probably be on CompositeSprite in a proper OO design, but it is kept here to not disturb the game runtime
    // since this is not useful for runtime
    public void CleanupEditor(Transform trashTr = null)
    {
        currentDef = null;
        // This assigns the component before cleanup, so the building is left with a
        // CompositeSprite even if it had none.
        compositeSprite = this.GetOrAddComponent<CompositeSprite>();
        if (compositeSprite != null)
            compositeSprite.CleanupEditor(trashTr);
    }

    /// <summary>
    /// Turns each authored piece into a layer. Its show type is mapped onto the same group letters
    /// that the Show*Group methods use.
    /// </summary>
    public void GenerateFromPieces(bool forEdit = false, int variationSeed = 0)
    {
        if (currentDef == null)
        {
            return;
        }

        if (currentDef.Pieces == null)
        {
            return;
        }
        foreach (BuildingPiece piece in currentDef.Pieces)
        {
            SpriteLayerData ld = new SpriteLayerData();
            ld.sprites = piece.frames.ToList();
            ld.variants = piece.variants;
            ld.pxDepth = piece.depth;
            ld.anim = piece.anim;
            ld.PixelAnim = piece.pixelAnim;
            ld.animPeriod = piece.animPeriod;
            ld.offset = piece.offset;

            ld.flat = piece.flat;
            ld.windy = piece.windAffected;
            ld.rndSeed = variationSeed;

            switch (piece.showType)
            {
                case BuildingPiece.ShowType.Always:
                    ld.animGroup = "";
                    break;
                case BuildingPiece.ShowType.Active:
                    ld.animGroup = "A";
                    break;
                case BuildingPiece.ShowType.Inactive:
                    ld.animGroup = "I";
                    break;
                case BuildingPiece.ShowType.Ripe:
                    ld.animGroup = "R";
                    break;
                case BuildingPiece.ShowType.Growing1:
                    ld.animGroup = "W";
                    break;
                case BuildingPiece.ShowType.Growing2:
                    ld.animGroup = "K";
                    break;
                case BuildingPiece.ShowType.Growing3:
                    ld.animGroup = "L";
                    break;
                case BuildingPiece.ShowType.Disabled:
                    ld.animGroup = "X";
                    break;
                case BuildingPiece.ShowType.Built:
                    ld.animGroup = "B";
                    break;
            }

            // Optional pieces are filtered only outside edit mode. A piece is kept when seed %
            // optionalN equals its optionalSequentialIndex, so with optionalN 3 and seed 7 only
            // the piece with sequential index 1 survives.
            if (!forEdit && piece.optionalIndex > 0 && piece.optionalN > 0 && (variationSeed % piece.optionalN) != piece.optionalSequentialIndex)
            {
                continue;
            }

            SpriteLayer sl = compositeSprite.AddLayer(ld);

            if (forEdit)
            {
                // In the editor, depth is turned into local z, so depth 20 gives z = -0.2 and
                // higher-depth pieces sit closer to the camera.
                TransformUtils.SetLocalZ(sl.go.transform, (-ld.pxDepth) * 0.01f);
            }

            if (forEdit)
            {
                // Each editor layer is wrapped in a "creatorLayer" parent that keeps the layer's
                // position and holds a BuildingCreatorLayer filled with the piece's settings.
                // OnValidate is then called so the new component applies those settings straight
                // away.
                GameObject parentGo = new GameObject("creatorLayer");
                parentGo.transform.SetParent(sl.go.transform.parent);
                parentGo.transform.localPosition = sl.go.transform.localPosition;
                sl.go.transform.SetParent(parentGo.transform);
                sl.go.transform.localPosition = Vector3.zero;

                BuildingCreatorLayer bcl = parentGo.GetOrAddComponent<BuildingCreatorLayer>();
                bcl.Frames = piece.frames;
                bcl.Variants = piece.variants;
                bcl.Anim = piece.anim;
                bcl.pixelAnim = piece.pixelAnim;
                bcl.AnimPeriod = piece.animPeriod;
                bcl.OptionalIndex = piece.optionalIndex;
                bcl.Show = piece.showType;
                bcl.WindAffected = piece.windAffected;
                bcl.Flat = piece.flat;
                bcl.Depth = piece.depth;
                bcl.OnValidate();
            }
        }
    }
}
