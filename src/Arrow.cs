/*
 * Lays out one UI arrow between two points in anchored UI space, built from a head sprite, pooled
 * straight segments and corner joints. Redraw picks one of six routes: custom pivots, a straight
 * horizontal or vertical line, a three-leg horizontal or vertical detour, or an L shape. It fills
 * per-segment centre and size arrays, then positions and activates the pieces it needs and hides
 * the rest. StartFollowing runs a coroutine that converts two tracked transforms to UI points,
 * adds fromOffset and toOffset, and calls Redraw each frame until the target is gone. SetColor
 * swaps the sprites and tint of every piece.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

public class Arrow : MonoBehaviour
{
    /// <summary>
    /// Arrow head. It and the two arrays below are filled by ArrowsHandler when the arrow is built,
    /// and Redraw expects none of them to be null.
    /// </summary>
    [HideInInspector] public RectTransform arrowPoint = null;
    /// <summary>
    /// Pool of segment rects. Redraw sizes its scratch arrays by this length, so a route can use at
    /// most this many segments.
    /// </summary>
    [HideInInspector] public RectTransform[] arrowLines = null;
    [HideInInspector] public RectTransform[] arrowJoints = null;

    /// <summary>
    /// Length in UI units of the first leg of a three-segment route; zero selects the straight or
    /// L-shaped routes instead.
    /// </summary>
    [HideInInspector] public int offset_value;
    public bool IsUpgrade { get; set; }

    /// <summary>
    /// Distance the end of the line is pulled back toward the source on the final axis, in the
    /// straight and L-shaped routes only.
    /// </summary>
    [FormerlySerializedAs("distOffset"), HideInInspector] public float finalDistOffset = 0f;

    /// <summary>
    /// With no offset_value, a perpendicular gap between the ends under this many UI units draws a
    /// single straight segment instead of an L.
    /// </summary>
    private static float switchToStraightThreshold = 6f;

    /// <summary>
    /// Added to the converted source and target UI points in TriggerRedraw before Redraw;
    /// toOffset's x may be mirrored there.
    /// </summary>
    [HideInInspector] public Vector3 fromOffset;
    [HideInInspector] public Vector3 toOffset;

    [HideInInspector] public bool offset_horizontal = true;
    /// <summary>
    /// Corner points given as offsets from the source point, in path order. When non-empty they
    /// override every other routing field.
    /// </summary>
    [HideInInspector] public Vector3[] customPivots = null;

    /// <summary>
    /// Z rotations in degrees of the joint sprite for each corner, named by the two directions the
    /// corner connects.
    /// </summary>
    private static int JOINT_ORIENTATION_S_E = 0;
    private static int JOINT_ORIENTATION_N_E = 90;
    private static int JOINT_ORIENTATION_N_W = 180;
    private static int JOINT_ORIENTATION_S_W = 270;

    /// <summary>
    /// Turns on debug markers and logs of the source and target positions in TriggerRedraw.
    /// </summary>
    public static bool VERBOSE_ARROW_DRAW = false;

    /// <summary>
    /// Computes the route from fromP to toP and applies it to the pooled pieces. Each call sets
    /// every piece's position, rotation and active state again, so it can run every frame.
    /// </summary>
    public void Redraw(Vector3 fromP, Vector3 toP)
    {
        // Distances are truncated to whole units, so a gap of 5.9 counts as 5.
        int x_offset = (int)Mathf.Abs(toP.x - fromP.x);
        int y_offset = (int)Mathf.Abs(toP.y - fromP.y);

        // Mathf.Sign returns 1 for zero, so when the two x values are less than one unit apart the
        // route is treated as going right.
        int x_sign = (int)Mathf.Sign((int)(toP.x - fromP.x));
        int y_sign = (int)Mathf.Sign((int)(toP.y - fromP.y));

        // Lines are draw like the arrow would be to the right (pointing right)
        // i.e. where we need the long size of the line to be horizontal

        // Coordinates
        int size = ArrowsHandler.LINE_SIZE;

        // Result arrow parameters
        int nLines = 1;
        int nJoints = 0;
        // Vector3 is a value type, so the head stays at the original target even after toP is
        // pulled back by finalDistOffset in the branches below.
        Vector3 arrowCenter = toP;
        int arrowOrientation = 0; // In degrees, orientation should be the arrow pointing South, East, North or West
        // Scratch arrays sized to the pools; entries past nLines or nJoints are left unused.
        Vector2[] pointLineCenters = new Vector2[arrowLines.Length];
        int[] pointLineSizeWidths = new int[arrowLines.Length];
        int[] pointLineSizeHeights = new int[arrowLines.Length];
        Vector2[] jointCenters = new Vector2[arrowJoints.Length];
        int[] jointOrientations = new int[arrowJoints.Length];

        if (customPivots != null && customPivots.Length > 0)
        {
            // If there are custom pivots, ignore the rest of the parameters and draw the arrow
            // - on custom pivots
            // - addapting to the orientations computed with from, to and pivots (upwards, downwards, leftwards, rightwards)
            int nCustomPivots = customPivots.Length;
            // Each pivot adds one segment and one joint, so customPivots.Length must stay below
            // arrowLines.Length and at most arrowJoints.Length.
            nLines = nCustomPivots + 1;
            nJoints = nCustomPivots;

            // Compute arrow point
            Vector3 lastPivot = customPivots.Last();
            // This is the last pivot in absolute UI coordinates. The head faces along the final
            // leg from it to toP.
            Vector3 beforeLastPivot = fromP + lastPivot;
            // A final leg within 0.01 in x is vertical: 0 degrees if toP is above and 180 if
            // below. Otherwise the head uses 270 going right and 90 going left.
            if (Mathf.Abs(beforeLastPivot.x - toP.x) < 0.01f)
            {
                arrowOrientation = toP.y > beforeLastPivot.y ? 0 : 180;
            }
            else
            {
                arrowOrientation = toP.x > beforeLastPivot.x ? 270 : 90;
            }

            // Compute joint orientations
            for (int p = 0; p < nLines - 1; p++)
            {
                // Joint p sits at pivot p. Its neighbours are the previous pivot, or fromP for the
                // first joint, and the next pivot, or toP for the last.
                Vector3 prev = p == 0 ? fromP : fromP + customPivots[p - 1];
                Vector3 curr = p < nLines - 1 ? fromP + customPivots[p] : toP;
                Vector3 next = p + 1 < nLines - 1 ? fromP + customPivots[p + 1] : toP;

                jointOrientations[p] = GetJointOrientation(prev, curr, next);
            }

            for (int p = 0; p < nLines; p++)
            {
                // Segment p runs from the previous corner to the next, with fromP opening the
                // first segment and toP closing the last.
                Vector3 p1 = p == 0 ? fromP : fromP + customPivots[p - 1];
                Vector3 p2 = p == nLines - 1 ? toP : fromP + customPivots[p];

                // Compute segments
                pointLineCenters[p] = (p1 + p2) / 2;
                pointLineSizeWidths[p] = (int)Mathf.Abs(p1.x - p2.x);
                // A zero extent marks the thin axis and gets the line thickness, so a vertical leg
                // ends up size wide and a horizontal leg size tall.
                if (pointLineSizeWidths[p] == 0) pointLineSizeWidths[p] = size;
                pointLineSizeHeights[p] = (int)Mathf.Abs(p1.y - p2.y);
                if (pointLineSizeHeights[p] == 0) pointLineSizeHeights[p] = size;

                // Compute joints
                if (p != nLines - 1)
                {
                    // Every segment but the last ends at a pivot, which is where its joint goes.
                    jointCenters[p] = p2;
                }
            }
        }
        else if (offset_value == 0 && y_offset < switchToStraightThreshold) // Straight line horizontally
        {
            nLines = 1;
            // Horizontal heads use -90 for right and 90 for left.
            arrowOrientation = x_sign == 1 ? -90 : 90;

            // Offset the end of the arrow
            toP.x += -x_sign * finalDistOffset;

            // Compute middle point
            int lineId = 0;
            // Example: from x 0 rightwards over 100 units with finalDistOffset 10, toP.x becomes
            // 90 and the centre 45, while the width keeps the full x_offset of 100.
            Vector3 middle = (toP + fromP) / 2;
            pointLineCenters[lineId] = middle;
            pointLineSizeWidths[lineId] = x_offset;
            pointLineSizeHeights[lineId] = size;
        }
        else if (offset_value == 0 && x_offset < switchToStraightThreshold) // Straight line vertically
        {
            nLines = 1;
            // Vertical straight heads use 0 for up and -180 for down.
            arrowOrientation = y_sign == 1 ? 0 : -180;

            // Offset the end of the arrow
            toP.y += -y_sign * finalDistOffset;

            // Compute middle point
            int lineId = 0;
            Vector3 middle = (toP + fromP) / 2;
            pointLineCenters[lineId] = middle;
            pointLineSizeWidths[lineId] = size;
            pointLineSizeHeights[lineId] = y_offset;
        }
        else if (offset_value != 0 && offset_horizontal)
        {
            nLines = 3;
            nJoints = 2;
            arrowOrientation = x_sign == 1 ? -90 : 90;
            // The route goes offset_value units sideways toward the target, then up or down to the
            // target's height, then across to the target. Example: fromP (0,0), toP (100,50) and
            // offset_value 20 give corners (20,0) and (20,50), and segments centred at (10,0)
            // width 20, (20,25) height 50 and (60,50) width 80.
            Vector3 midPoint1 = fromP + Vector3.right * x_sign * (float)offset_value;
            Vector3 midPoint2 = midPoint1;
            midPoint2.y = toP.y;

            int offset_x = Mathf.Abs(offset_value);
            // Length of the last, horizontal leg from the second corner to the target.
            int offset_y = (int)Mathf.Abs(toP.x - midPoint2.x);

            Vector3 firstLine = (fromP + midPoint1) / 2;
            Vector3 secondLine = (midPoint1 + midPoint2) / 2;
            Vector3 thirdLine = (toP + midPoint2) / 2;

            int lineId = 0;
            pointLineCenters[lineId] = firstLine;
            pointLineSizeWidths[lineId] = offset_x;
            pointLineSizeHeights[lineId] = size;
            jointCenters[lineId] = midPoint1;
            jointOrientations[lineId] = GetJointOrientation(fromP, midPoint1, midPoint2);
            lineId = 1;
            pointLineCenters[lineId] = secondLine;
            pointLineSizeWidths[lineId] = size;
            pointLineSizeHeights[lineId] = y_offset;
            jointCenters[lineId] = midPoint2;
            jointOrientations[lineId] = GetJointOrientation(midPoint1, midPoint2, toP);
            lineId = 2;
            pointLineCenters[lineId] = thirdLine;
            pointLineSizeWidths[lineId] = offset_y;
            pointLineSizeHeights[lineId] = size;
        }
        else if (offset_value != 0 && !offset_horizontal)
        {
            nLines = 3;
            nJoints = 2;
            arrowOrientation = y_sign == 1 ? 0 : 180;
            // The first leg here is not signed by the target's direction: a negative offset_value
            // goes down whatever the target's position.
            Vector3 midPoint1 = fromP + Vector3.up * (float)offset_value;
            Vector3 midPoint2 = midPoint1;
            midPoint2.x = toP.x;

            int offset_y = Mathf.Abs(offset_value);
            // Length of the last, vertical leg from the second corner to the target.
            int offset_x = (int)Mathf.Abs(toP.y - midPoint2.y);

            Vector3 firstLine = (fromP + midPoint1) / 2;
            Vector3 secondLine = (midPoint1 + midPoint2) / 2;
            Vector3 thirdLine = (toP + midPoint2) / 2;

            int lineId = 0;
            pointLineCenters[lineId] = firstLine;
            pointLineSizeWidths[lineId] = size;
            pointLineSizeHeights[lineId] = offset_y;
            jointCenters[lineId] = midPoint1;
            jointOrientations[lineId] = GetJointOrientation(fromP, midPoint1, midPoint2);
            lineId = 1;
            pointLineCenters[lineId] = secondLine;
            pointLineSizeWidths[lineId] = x_offset;
            pointLineSizeHeights[lineId] = size;
            jointCenters[lineId] = midPoint2;
            jointOrientations[lineId] = GetJointOrientation(midPoint1, midPoint2, toP);
            lineId = 2;
            pointLineCenters[lineId] = thirdLine;
            pointLineSizeWidths[lineId] = size;
            pointLineSizeHeights[lineId] = offset_x;
        }
        else
        {
            // Regular arrow (l shape)
            nLines = 2;
            // L shape: a horizontal leg from fromP to the target's x, then a vertical leg to the
            // target. This also covers offset_value 0 when both gaps are at or above the
            // threshold.
            nJoints = 1;
            arrowOrientation = y_sign == 1 ? 0 : -180;

            // Offset the end of the arrow
            toP.y += -y_sign * finalDistOffset;

            // Corner at the target's x and the source's y, with z 0.
            Vector3 midPoint = new Vector3(toP.x, fromP.y);

            Vector3 firstLine = (fromP + midPoint) / 2;
            Vector3 secondLine = (midPoint + toP) / 2;

            int lineId = 0;
            pointLineCenters[lineId] = firstLine;
            pointLineSizeWidths[lineId] = x_offset;
            pointLineSizeHeights[lineId] = size;
            jointCenters[lineId] = midPoint;
            jointOrientations[lineId] = GetJointOrientation(fromP, midPoint, toP);
            lineId = 1;
            pointLineCenters[lineId] = secondLine;
            pointLineSizeWidths[lineId] = size;
            pointLineSizeHeights[lineId] = y_offset;
        }

        // Debug markers at both ends, using toP after any pull-back.
        DebugUtils.DrawSquare(fromP, Color.black, 1f, 0.25f);
        DebugUtils.DrawSquare(toP, Color.black, 1f, 0.25f);

        // From computed parameters, move the used elements and set the unused ones to inactive
        // - Arrow
        arrowPoint.anchoredPosition = arrowCenter;
        // Only the z rotation is set, turning the head sprite to face along the final leg.
        arrowPoint.localEulerAngles = new Vector3(0, 0, arrowOrientation);
        // - Joints
        for (int j = 0; j < nJoints; j++)
        {
            arrowJoints[j].SetActive(true);
            arrowJoints[j].anchoredPosition = jointCenters[j];
            arrowJoints[j].localEulerAngles = new Vector3(0, 0, jointOrientations[j]);
            // Naming each joint by index and rotation makes the chosen orientation visible in the
            // hierarchy.
            arrowJoints[j].name = string.Format("Joint {0} rot {1}", j, jointOrientations[j]);
        }
        for (int j = nJoints; j < arrowJoints.Length; j++) // Set unused joints to inactive
        {
            arrowJoints[j].SetActive(false);
        }
        // - Lines
        for (int i = 0; i < nLines; i++)
        {
            // A height equal to the thickness marks a horizontal segment. Any segment whose height
            // is exactly size takes the same path.
            bool invertProportions = pointLineSizeHeights[i] == size;

            // Revert the proportions
            pointLineSizeHeights[i] *= 2;
            // Both axes are doubled and the thin axis doubled once more, so every segment ends up
            // 4*size across and twice its length along. With size 4, a horizontal leg 50 long
            // becomes width 100 and height 16.
            pointLineSizeWidths[i] *= 2;
            if (invertProportions) pointLineSizeHeights[i] *= 2;
            else pointLineSizeWidths[i] *= 2;

            arrowLines[i].SetActive(true);
            // Rotation is reset first because a pooled line may have been a rotated horizontal
            // segment on the previous redraw.
            arrowLines[i].localEulerAngles = Vector3.zero;
            arrowLines[i].anchoredPosition = pointLineCenters[i];
            arrowLines[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pointLineSizeWidths[i]);
            arrowLines[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pointLineSizeHeights[i]);

            if (invertProportions) // Why no just InvertProportions()? Becaus I want to keep the pointLineWidth and Height variables sill
            {
                // Horizontal segments become an upright rect with width and height swapped, turned
                // 90 degrees, so the line sprite always runs along its local vertical axis. The
                // 100 by 16 example becomes a rect 16 wide and 100 tall, shown as 100 across.
                arrowLines[i].localEulerAngles = new Vector3(0, 0, 90);
                arrowLines[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, pointLineSizeWidths[i]);
                arrowLines[i].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, pointLineSizeHeights[i]);
            }
        }

        // Pieces beyond the counts stay in the pool, hidden, for routes that need more segments
        // later.
        for (int i = nLines; i < arrowLines.Length; i++) // Set unused lines to inactive
        {
            arrowLines[i].SetActive(false);
        }
    }

    /// <summary>
    /// Maps the two directions leaving a corner to the joint's rotation. The pair is unordered: S
    /// with E and E with S both give 0. Any pair that is not one vertical and one horizontal
    /// direction, such as a straight or doubled-back path, falls back to 0.
    /// </summary>
    private int GetJointOrientation(Direction fromDir, Direction toDir)
    {
        if (fromDir == Direction.S && toDir == Direction.E)
            return JOINT_ORIENTATION_S_E;
        if (fromDir == Direction.S && toDir == Direction.W)
            return JOINT_ORIENTATION_S_W;
        if (fromDir == Direction.N && toDir == Direction.E)
            return JOINT_ORIENTATION_N_E;
        if (fromDir == Direction.N && toDir == Direction.W)
            return JOINT_ORIENTATION_N_W;
        if (fromDir == Direction.E && toDir == Direction.N)
            return JOINT_ORIENTATION_N_E;
        if (fromDir == Direction.E && toDir == Direction.S)
            return JOINT_ORIENTATION_S_E;
        if (fromDir == Direction.W && toDir == Direction.N)
            return JOINT_ORIENTATION_N_W;
        if (fromDir == Direction.W && toDir == Direction.S)
            return JOINT_ORIENTATION_S_W;

        return 0;
    }

    /// <summary>
    /// Derives both directions with DirectionHelper.PointsToDirection, pairing the corner p1 with
    /// each neighbour: p0 before it and p2 after it.
    /// </summary>
    private int GetJointOrientation(Vector3 p0, Vector3 p1, Vector3 p2)
    {
        Direction fromDir = DirectionHelper.PointsToDirection(p1, p0);
        Direction toDir = DirectionHelper.PointsToDirection(p1, p2);

        return GetJointOrientation(fromDir, toDir);
    }

    public void StartFollowing(Transform fromTr, Transform toTr, bool switchOffset = false, bool keepUpdating = true)
    {
        // StartCoroutine runs the coroutine up to its first yield before returning, so the first
        // Redraw has already happened when this call returns.
        StartCoroutine(FollowWithArrowCO(fromTr, toTr, switchOffset, keepUpdating));
    }

    public IEnumerator FollowWithArrowCO(Transform fromTr, Transform toTr, bool switchOffset = false, bool keepUpdating = true)
    {
        // Whether each end is a UI element is checked once and passed to every conversion.
        bool fromIsRectTr = fromTr.GetComponent<RectTransform>() != null;
        bool toIsRectTr = toTr.GetComponent<RectTransform>() != null;

        TriggerRedraw(fromTr, fromIsRectTr, toTr, toIsRectTr, switchOffset);

        // Without keepUpdating the arrow is drawn once and stays fixed.
        if (!keepUpdating)
            yield break;

        while (true)
        {
            if (!TriggerRedraw(fromTr, fromIsRectTr, toTr, toIsRectTr, switchOffset))
                yield break;

            yield return null;
        }
    }

    bool TriggerRedraw(Transform fromTr, bool fromIsRectTr, Transform toTr, bool toIsRectTr, bool switchOffset)
    {
        Vector3 from_obj_to_ui_position = UIUtils.WorldToUIPoint(fromTr.position, fromIsRectTr);
        if (VERBOSE_ARROW_DRAW)
        {
            Debug.Log(fromTr.gameObject);
            DebugUtils.DrawX(fromTr.position, Color.red);
            DebugUtils.DrawX(from_obj_to_ui_position, Color.blue);
        }

        // Unity objects convert to false once destroyed, so a destroyed target ends the follow
        // loop. The check comes after the source is converted, so the source must still exist.
        if (!toTr)
            return false;

        Vector3 to_obj_to_ui_position = UIUtils.WorldToUIPoint(toTr.position, toIsRectTr);

        if (VERBOSE_ARROW_DRAW)
        {
            DebugUtils.DrawX(toTr.position, Color.yellow);
            DebugUtils.DrawX(to_obj_to_ui_position, Color.blue);

            Debug.LogError("Arrow from " + from_obj_to_ui_position.ToString() + " to " + to_obj_to_ui_position.ToString());
        }

        Vector3 offs = toOffset;

        switchOffset = true;

        if (switchOffset)
        {
            // When the source is right of the target, the x part of toOffset is negated so the end
            // offset mirrors to the other side.
            if (from_obj_to_ui_position.x > to_obj_to_ui_position.x)
                offs.x = -toOffset.x;
        }

        Redraw(from_obj_to_ui_position + fromOffset, to_obj_to_ui_position + offs);

        return true;
    }

    /// <summary>
    /// A cast of -1 matches no enum member, so the first SetColor call always applies sprites.
    /// </summary>
    private ArrowColor currentColor = (ArrowColor)(-1); // Invalid color to start with
    public void SetColor(ArrowColor col, Color colorForColorable = default)
    {
        // Repeated calls with the same color are skipped, except for COLORABLE, whose tint can
        // differ between calls.
        if (currentColor == col && col != ArrowColor.COLORABLE)
            return;

        // The color is stored before the switch, so a value with no case is recorded but changes
        // nothing on screen.
        currentColor = col;

        var spritesHandler = Game.I.spritesHandler;
        switch (col)
        {
            case ArrowColor.RED:
                SetColors(spritesHandler.arrowPointRed, spritesHandler.arrowLineRed, spritesHandler.arrowJointRed, Color.white);
                break;
            case ArrowColor.BLUE:
                SetColors(spritesHandler.arrowPointBlue, spritesHandler.arrowLineBlue, spritesHandler.arrowJointBlue, Color.white);
                break;
            case ArrowColor.GREY:
                SetColors(spritesHandler.arrowPointGrey, spritesHandler.arrowLineGrey, spritesHandler.arrowJointGrey, Color.white);
                break;
            case ArrowColor.BROWN_CONTRAST:
                SetColors(spritesHandler.arrowPointBrown, spritesHandler.arrowLineBrown, spritesHandler.arrowJointBrown, Color.white);
                break;
            case ArrowColor.BROWN_LIGHT:
                SetColors(spritesHandler.arrowPointBrownLight, spritesHandler.arrowLineBrownLight, spritesHandler.arrowJointBrownLight, Color.white);
                break;
            case ArrowColor.GREEN_LIGHT:
                SetColors(spritesHandler.arrowPointGreenLight, spritesHandler.arrowLineGreenLight, spritesHandler.arrowJointGreenLight, Color.white);
                break;
            case ArrowColor.GREEN_DARK:
                SetColors(spritesHandler.arrowPointGreenDark, spritesHandler.arrowLineGreenDark, spritesHandler.arrowJointGreenDark, Color.white);
                break;
            case ArrowColor.INVISIBLE:
                SetColors(spritesHandler.emptySprite, spritesHandler.emptySprite, spritesHandler.emptySprite, Color.white);
                break;
            case ArrowColor.COLORABLE:
                // Only COLORABLE uses white sprites tinted with the caller's color; every other
                // case puts a white tint on colored sprites.
                SetColors(spritesHandler.arrowPointWhite, spritesHandler.arrowLineWhite, spritesHandler.arrowJointWhite, colorForColorable);
                break;
            default: break;

        }
    }

    /// <summary>
    /// Applies to every pooled line and joint, including inactive ones, so pieces activated by a
    /// later Redraw already match.
    /// </summary>
    private void SetColors(Sprite point, Sprite line, Sprite joint, Color col)
    {
        _arrowPointImage.sprite = point;
        _arrowPointImage.color = col;
        foreach (var l in arrowLines)
        {
            var img = l.GetComponent<Image>();
            img.sprite = line;
            img.color = col;
        }
        foreach (var j in arrowJoints)
        {
            var img = j.GetComponent<Image>();
            img.sprite = joint;
            img.color = col;
        }
    }

    /// <summary>
    /// Image of the head, assigned by ArrowsHandler.CreateArrowPoint; SetColors needs it set.
    /// </summary>
    public Image _arrowPointImage = null;

    public void Hide()
    {
        gameObject.SetActiveFast(false);
    }
    
    public void Show()
    {
        gameObject.SetActiveFast(true);
    }
}
