/*
 * Holds one section of track: a GameObject root placed at a track offset, plus an array of
 * interactive objects indexed by slot. The slots are laid out three to a row, so slot = x + y * 3.
 * Contents come from JSON through loadDefinition, in either a dense "slots" form or a sparse "IOs"
 * form, and getJSON writes them back in the "IOs" form. updateSlot, updateSlotPathID and
 * FlipHorizontally edit the contents in place. Each of these changes is followed by
 * calculateBlockGrid, and the block grid it builds is what updateSlot, update, hit and findTarget
 * read to decide occupancy, movement and targets.
 */
using Boomlagoon.JSON;
using System.Xml.Serialization;

using UnityEngine;

using System;
using System.Collections.Generic;

public class Slice {
    GameObject m_sliceRoot;
    float m_trackOffset;
    /// <summary>
    /// Indexed by slot number. A null entry is an empty slot. An entry can also exist with a null
    /// template, and getJSON and calculateBlockGrid treat that as empty too.
    /// </summary>
    InteractiveObject[] m_interactiveObjects = new InteractiveObject[Common.NUM_INTERACTIVE_SLOTS];
    /// <summary>
    /// Occupancy per slot as built by calculateBlockGrid: 0 is free, 1 is the slot an object sits
    /// in, and -(i + 1) marks a cell covered by the mask of the object in slot i, so -5 points back
    /// to slot 4.
    /// </summary>
    int[] m_blockGrid = new int[Common.NUM_INTERACTIVE_SLOTS];
    /// <summary>
    /// Scratch copy of the block grid that update uses to trial a frame's moves. When the moves are
    /// accepted, update swaps it with m_blockGrid, so the two arrays trade roles.
    /// </summary>
    int[] m_testGrid = new int[Common.NUM_INTERACTIVE_SLOTS];
    /// <summary>
    /// For each object index, the slot it has reserved to move into this frame, or -1 when it is
    /// not moving.
    /// </summary>
    int[] m_movingGrid = new int[Common.NUM_INTERACTIVE_SLOTS];

    /// <summary>
    /// Builds an empty slice: every slot is null, so the block grid ends up all zeros.
    /// </summary>
    public Slice(int id, GameObject parent, Vector3 pos, float yAngle) {
        makeRoot(id, parent, pos, yAngle);
        calculateBlockGrid();
    }
    /// <summary>
    /// The root is built before loading because loadDefinition parents each object under
    /// m_sliceRoot and names the root in its error messages.
    /// </summary>
    public Slice(int id, JSONObject definition, GameObject parent, Vector3 pos, float yAngle, FairyTemplate fairyTemplate) {
        makeRoot(id, parent, pos, yAngle);
        loadDefinition(definition, fairyTemplate);
    }

    public float TrackOffset { get { return m_trackOffset; } set { m_trackOffset = value; } }
    bool m_Active = true;
    public bool Active { get { return m_Active; } set { m_Active = value; } }
    public GameObject SliceRoot { get { return m_sliceRoot; } set { m_sliceRoot = value; } }
    public InteractiveObject[] InteractiveObjects { get { return m_interactiveObjects; } set { m_interactiveObjects = value; } }
    public int[] BlockGrid { get { return m_blockGrid; } set { m_blockGrid = value; } }

    /// <summary>
    /// Reads one of two layouts. With "slots", the array holds one template number per slot and
    /// must have at least NUM_INTERACTIVE_SLOTS entries. Otherwise "IOs" lists only the occupied
    /// slots, each with slot, id and an optional path id; this is the form getJSON writes.
    /// </summary>
    public void loadDefinition(JSONObject definition, FairyTemplate fairyTemplate) {
        if (definition.ContainsKey("slots")) {
            JSONArray slotsArray = definition.GetArray("slots");
            for (int j = 0; j < Common.NUM_INTERACTIVE_SLOTS; j++) {
                int iotNumber = (int)slotsArray[j].Number;
                IOTemplate iot = Common.IOTemplatesManager.getTemplate(iotNumber);
                // An empty ValidSlots list means any slot is allowed. A template placed in a slot
                // outside its list is only logged and is still placed.
                if (iot != null && iot.ValidSlots.Count > 0 && iot.ValidSlots.IndexOf(j) < 0) {
                    Debug.LogError(m_sliceRoot.transform.parent.gameObject.name + " " + m_sliceRoot.name + " has " + iot.m_iconFilename + " in invalid slot");
                }
                // An object is created for every slot here, even when the lookup finds no
                // template, and the dense form carries no path template.
                m_interactiveObjects[j] = new InteractiveObject(m_sliceRoot, iot,  null, j, fairyTemplate);
            }
            calculateBlockGrid();
        } else {
            JSONArray iosArray = definition.GetArray("IOs");
            for (int i = 0; i < iosArray.Length; i++) {
                JSONObject ioObj = iosArray[i].Obj;
                int slot = (int)ioObj.GetNumber("slot");
                int id = (int)ioObj.GetNumber("id");
                IOPathTemplate iopt = null;
                // Without "path id" the object gets no path template.
                if (ioObj.ContainsKey("path id")) {
                    iopt = Common.IOPathTemplatesManager.getTemplate((int)ioObj.GetNumber("path id"));
                }
                IOTemplate iot = Common.IOTemplatesManager.getTemplate(id);
                if (iot != null && iot.ValidSlots.Count > 0 && iot.ValidSlots.IndexOf(slot) < 0) {
                    Debug.LogError(m_sliceRoot.transform.parent.gameObject.name + " " + m_sliceRoot.name + " has " + iot.m_iconFilename + " in invalid slot");
                }
                // Unknown ids are logged and skipped, which leaves that slot as it was.
                if (iot != null) {
                    m_interactiveObjects[slot] = new InteractiveObject(m_sliceRoot, iot, iopt, slot, fairyTemplate);
                } else {
                    Debug.LogError("null template for id " + id + " at iosArray[" + i + "] in slot " + slot);
                }
            }
            calculateBlockGrid();
        }
    }

    private void makeRoot(int id, GameObject parent, Vector3 pos, float yAngle) {
        m_sliceRoot = new GameObject("slice " + id);
        m_sliceRoot.transform.parent = parent.transform;
        updateRootPosition(pos, yAngle);
    }

    /// <summary>
    /// Writes the sparse "IOs" form that loadDefinition reads back. Slots that are null or have no
    /// template are left out, and "path id" appears only when a path template is set. For example,
    /// an object with template 7 in slot 4 becomes {"slot":4,"id":7}.
    /// </summary>
    public JSONValue getJSON() {
        JSONObject sliceJSON = new JSONObject();
        JSONArray ioArray = new JSONArray();
        for (int i = 0; i < Common.NUM_INTERACTIVE_SLOTS; i++) {
            if (m_interactiveObjects[i] != null && m_interactiveObjects[i].InteractiveObjectTemplate != null) {
                JSONObject ioJSON = new JSONObject();
                ioJSON.Add("slot", i);
                ioJSON.Add("id", m_interactiveObjects[i].InteractiveObjectTemplate.Id);
                if (m_interactiveObjects[i].IOPathTemplate != null) {
                    ioJSON.Add("path id", m_interactiveObjects[i].IOPathTemplate.Id);
                }
                ioArray.Add(ioJSON);
            }
        }
        sliceJSON.Add("IOs", ioArray);
        return sliceJSON;
    }

    /// <summary>
    /// Replaces the object in a slot by template id and returns false when the new template's mask
    /// would overlap another object. In that case the previous template is rebuilt in place, since
    /// its game objects are already destroyed. The existing path template carries over to whichever
    /// object is built, and id 0 skips the overlap check.
    /// </summary>
    public bool updateSlot(int slotno, int templateID) { 
        bool allowUpdate = true;
        int oldId = 0;
        IOPathTemplate iopt = null;
        if (m_interactiveObjects[slotno] != null) {
            if (m_interactiveObjects[slotno].InteractiveObjectTemplate != null) {
                oldId = m_interactiveObjects[slotno].InteractiveObjectTemplate.Id;
            }
            iopt = m_interactiveObjects[slotno].IOPathTemplate;
            m_interactiveObjects[slotno].destroyGameObjects();
        }
        if (!templateID.Equals(0)) {
            IOTemplate newTemplate = Common.IOTemplatesManager.getTemplate(templateID);
            //we need to check for masks that overlap current objects
            m_interactiveObjects[slotno] = null;
            calculateBlockGrid();
            int xslot = slotno % 3;
            int yslot = slotno / 3;
            for (int im = 0; im < newTemplate.MaskList.Count; im++) {
                int mask = newTemplate.MaskList[im];
                // A mask value indexes a grid NUM_MASK_SLOTS_ACROSS wide. Subtracting
                // MASK_OFFSET_X and MASK_OFFSET_Y turns its column and row into an offset relative
                // to the object's slot.
                int xoffset = (mask % Common.NUM_MASK_SLOTS_ACROSS) - Common.MASK_OFFSET_X;
                int yoffset = (mask / Common.NUM_MASK_SLOTS_ACROSS) - Common.MASK_OFFSET_Y;
                int testx = xslot + xoffset;
                int testy = yslot + yoffset;
                // Mask cells that fall outside the three-by-three slice are ignored. Any covered
                // cell that is already occupied or masked rejects the change.
                if (testx >= 0 && testy >= 0 && testx < 3 && testy < 3) {
                    int slot = testx + testy * 3;
                    if (m_blockGrid[slot] != 0) {
                        allowUpdate = false;
                        break;
                    }
                }
            }
            if (!allowUpdate) {
                templateID = oldId;
            }
        }
        m_interactiveObjects[slotno] = new InteractiveObject(m_sliceRoot, Common.IOTemplatesManager.getTemplate(templateID), iopt, slotno, null);
        calculateBlockGrid();
        return allowUpdate;
    }
    /// <summary>
    /// Swaps only the path template of an existing object, and returns false without changing
    /// anything when the slot is null. The block grid is not rebuilt because calculateBlockGrid
    /// does not read path templates.
    /// </summary>
    public bool updateSlotPathID(int slotno, int newPathID) {
        if (m_interactiveObjects[slotno] != null) {
            m_interactiveObjects[slotno].IOPathTemplate = Common.IOPathTemplatesManager.getTemplate(newPathID);
            return true;
        }
        return false;
    }
    public void updateRootPosition(Vector3 pos, float yAngle){
        m_sliceRoot.transform.localPosition = pos;
        m_sliceRoot.transform.localEulerAngles = new Vector3(0, yAngle, 0);
    }

    /// <summary>
    /// Rebuilds occupancy from scratch in slot order: each object marks its own cell 1, then its
    /// mask cells -(i + 1). Later slots write over earlier ones, so a cell claimed by two objects
    /// keeps the value from the higher slot, and a mask offset of zero overwrites the object's own
    /// 1. Example: an object in slot 4 (x 1, y 1) with a mask offset of (+1, 0) marks slot 5 with
    /// -5.
    /// </summary>
    void calculateBlockGrid(){
        for (int i = 0; i < Common.NUM_INTERACTIVE_SLOTS; i++) {
            m_blockGrid[i] = 0;
        }
        for (int i = 0; i < Common.NUM_INTERACTIVE_SLOTS; i++) {
            if (m_interactiveObjects[i] != null && m_interactiveObjects[i].InteractiveObjectTemplate != null) {
                m_blockGrid[i] = 1;
                int slotx = i % 3;
                int sloty = i / 3;
                for (int im = 0; im < m_interactiveObjects[i].InteractiveObjectTemplate.MaskList.Count; im++) {
                    int mask = m_interactiveObjects[i].InteractiveObjectTemplate.MaskList[im];
                    int xoffset = (mask % Common.NUM_MASK_SLOTS_ACROSS) - Common.MASK_OFFSET_X;
                    int yoffset = (mask / Common.NUM_MASK_SLOTS_ACROSS) - Common.MASK_OFFSET_Y;
                    int testx = slotx + xoffset;
                    int testy = sloty + yoffset;
                    if (testx >= 0 && testy >= 0 && testx < 3 && testy < 3) {
                        int slot = testx + testy * 3;
                        m_blockGrid[slot] = -i - 1;

                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns off the colliders of every object in the slice before collecting the one in slotNo,
    /// and returns whatever GameObject collect gives back.
    /// </summary>
    internal GameObject consume(float gameTime, int slotNo) {
        for (int i = 0; i < m_interactiveObjects.Length; i++) {
            if (m_interactiveObjects[i] != null) {
                m_interactiveObjects[i].colliderActive(false);
            }
        }
        return m_interactiveObjects[slotNo].collect(gameTime);
    }

    /// <summary>
    /// DestroyImmediate removes the root together with all of its children at once, so the slice's
    /// objects go with it.
    /// </summary>
    internal void destroyObjects() {
        GameObject.DestroyImmediate(m_sliceRoot);
    }

    /// <summary>
    /// Runs from the last child down, since each immediate destroy shifts the later children down.
    /// </summary>
    public void deleteChildren() {
        if (m_sliceRoot != null) {
            for (int i = m_sliceRoot.transform.childCount - 1; i >= 0; i--) {
                GameObject.DestroyImmediate(m_sliceRoot.transform.GetChild(i).gameObject);
            }
        }
    }
    /// <summary>
    /// Mirrors the slice left to right: column x moves to 2 - x within the same row, so columns 0
    /// and 2 swap and 1 stays. Each template is replaced by its FlippedHorizontally id, and the
    /// path template is kept. The old children are deleted first because every slot, empty ones
    /// included with id 0, gets a new InteractiveObject.
    /// </summary>
    public void FlipHorizontally() {
        deleteChildren();
        int[] flippedTemplateIds = new int[Common.NUM_INTERACTIVE_SLOTS];
        IOPathTemplate[] iopts = new IOPathTemplate[Common.NUM_INTERACTIVE_SLOTS]; 
        for (int slotY = 0; slotY < 3; slotY++) {
            for (int slotX = 0; slotX < 3; slotX++) {
                int newSlotX = 3 - (slotX + 1);
                int oldSlot = slotX + slotY * 3;
                int templateId = 0;
                IOPathTemplate iopt = null;
                if (m_interactiveObjects[oldSlot] != null && m_interactiveObjects[oldSlot].InteractiveObjectTemplate != null) {
                    templateId = m_interactiveObjects[oldSlot].InteractiveObjectTemplate.FlippedHorizontally;
                    iopt = m_interactiveObjects[oldSlot].IOPathTemplate;
                }
                flippedTemplateIds[newSlotX + slotY * 3] = templateId ;
                iopts[newSlotX + slotY * 3] = iopt;
            }
        }
        for (int i = 0; i < Common.NUM_INTERACTIVE_SLOTS; i++) {
            m_interactiveObjects[i] = new InteractiveObject(m_sliceRoot, Common.IOTemplatesManager.getTemplate(flippedTemplateIds[i]), iopts[i], i, null);
        }
        calculateBlockGrid();
    }

    /// <summary>
    /// When the object reports a hit, only the cell it currently occupies is freed, and its mask
    /// cells stay marked. ActiveSlot is used because an object that has moved no longer sits at its
    /// array index.
    /// </summary>
    internal bool hit(int slotNo) {
        bool hitObject = m_interactiveObjects[slotNo].hit();
        if (hitObject) {
            m_blockGrid[m_interactiveObjects[slotNo].ActiveSlot] = 0;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Resets each object, then rebuilds the grid from the objects' templates and array indices,
    /// discarding cells freed by hit or changed by moves.
    /// </summary>
    internal void reset() {
        for (int i = 0; i < m_interactiveObjects.Length; i++) {
            if (m_interactiveObjects[i] != null) {
                m_interactiveObjects[i].reset();
            }
        }
        calculateBlockGrid();
    }

    /// <summary>
    /// Shows the slice only while its track offset lies between 10 behind and 150 ahead of the
    /// player. With offset 300, progress 100 gives a difference of 200 and hides it; progress 160
    /// gives 140 and shows it again. Active slices then run a two-pass move check, so objects
    /// change slots only when every requested move fits.
    /// </summary>
    internal void update(float playerProgress, float gameTime, float nonPausingGameTime) {
        float progressDifference = m_trackOffset - playerProgress;
        if (m_Active) {
            if (progressDifference > 150 || progressDifference < -10) {
                setActive(false);
            }
        } else {
            if (!m_Active && progressDifference > -10 && progressDifference < 150) {
                setActive(true);
            }
        }
        if (m_Active) {
            // Each frame starts from the committed grid, with no moves reserved.
            for (int i = 0; i < m_interactiveObjects.Length; i++) {
                m_movingGrid[i] = -1;
                m_testGrid[i] = m_blockGrid[i];
                if (m_interactiveObjects[i] != null) {
                    m_interactiveObjects[i].update(gameTime, nonPausingGameTime, progressDifference);
                }
            }
            bool movingAny = false;
            for (int i = 0; i < m_interactiveObjects.Length; i++) {
                if (m_interactiveObjects[i] != null) {
                    // First pass: a destination already claimed by a lower-indexed object is
                    // refused. An accepted mover frees its current cell in the test grid, so
                    // another object may move into that cell.
                    int moveTo = m_interactiveObjects[i].wantsToMoveTo(gameTime);
                    if (moveTo != -1) {
                        bool destAlreadyReserved = false;
                        for (int j = 0; j < i; j++) {
                            if (m_movingGrid[j] == moveTo) {
                                destAlreadyReserved = true;
                                break;
                            }
                        }
                        if (!destAlreadyReserved) {
                            m_testGrid[m_interactiveObjects[i].ActiveSlot] = 0;
                            m_movingGrid[i] = moveTo;
                            movingAny = true;
                        }
                    }
                }
            }
            bool collison = false;
            if (movingAny) {
                movingAny = false;
                // Second pass: each reserved destination must be free in the test grid, and is
                // then marked 1. A single conflict cancels every move this frame, including those
                // that fitted.
                for (int i = 0; i < m_movingGrid.Length; i++) {
                    if (m_movingGrid[i] > -1) {
                        if (m_testGrid[m_movingGrid[i]] == 0) {
                            m_testGrid[m_movingGrid[i]] = 1;
                            movingAny = true;
                        } else {
                            collison = true;
                            break;
                        }
                    }
                }
            }
            if (!collison && movingAny) {
                // Swapping the arrays commits the trial grid without copying, and the old block
                // grid becomes next frame's scratch. Only vacated and destination cells differ
                // from before; mask cells are unchanged.
                int[] oldBlockGrid = m_blockGrid;
                m_blockGrid = m_testGrid;
                m_testGrid = oldBlockGrid;
                for (int i = 0; i < m_movingGrid.Length; i++) {
                    if (m_interactiveObjects[i] != null && m_movingGrid[i] != -1) {
                        m_interactiveObjects[i].beginMovingTo(gameTime, m_movingGrid[i]);
                    }
                }
            }
        }
    }

    void setActive(bool active) {
        m_sliceRoot.SetActive(active);
        m_Active = active;
    }

    /// <summary>
    /// Returns the object occupying or masking the player's slot, but only when it is a Jellyfish,
    /// Mutant, Piranha or Rock. A free cell returns null at once. A negative cell decodes to its
    /// owner, so -5 gives slot 4. A value of 1 uses the object whose ActiveSlot equals playerSlot.
    /// </summary>
    internal InteractiveObject findTarget(int playerSlot) {
        int target = Array.FindIndex(m_interactiveObjects, io => io != null && io.ActiveSlot == playerSlot);
        if (m_blockGrid[playerSlot] == 0) {
            return null;
        } else if (m_blockGrid[playerSlot] < 0) {
            target = -m_blockGrid[playerSlot] - 1;
        }
        if (m_interactiveObjects[target] != null && m_interactiveObjects[target].InteractiveObjectTemplate != null) {
            InteractiveObject io = m_interactiveObjects[target];
            if (io.InteractiveObjectTemplate.ObjectType == IOTemplate.IOType.Jellyfish ||
                    io.InteractiveObjectTemplate.ObjectType == IOTemplate.IOType.Mutant ||
                    io.InteractiveObjectTemplate.ObjectType == IOTemplate.IOType.Piranha ||
                    io.InteractiveObjectTemplate.ObjectType == IOTemplate.IOType.Rock) {
                return io;
            }
        }
        return null;
    }

    /// <summary>
    /// Hides the game object of each object that is not a Gem, and returns a newly created list.
    /// </summary>
    internal List<GameObject> getStaticList() {
        List<GameObject> result = new List<GameObject>();
        for (int i = 0; i < m_interactiveObjects.Length; i++) {
            if (m_interactiveObjects[i] != null && m_interactiveObjects[i].InteractiveObjectTemplate.ObjectType != IOTemplate.IOType.Gem) {
                m_interactiveObjects[i].GameObj.SetActive(false);
            }
        }
        return result;
    }

    /// <summary>
    /// Like consume, disables every object's collider first, then passes the non-pausing time to
    /// the object in slotNo.
    /// </summary>
    internal void Collide(float nonPausingGameTime, int slotNo) {
        for (int i = 0; i < m_interactiveObjects.Length; i++) {
            if (m_interactiveObjects[i] != null) {
                m_interactiveObjects[i].colliderActive(false);
            }
        }
        m_interactiveObjects[slotNo].Collide(nonPausingGameTime);
    }
}
