/*
 * Spawns a fairy model under each menu avatar slot, then tracks which slot is selected, restoring
 * the saved choice on start and cycling through slots on request. Every selection change moves the
 * chosen avatar to ReadyPosition and opens or closes the cash purchase button depending on whether
 * that fairy is unlocked. It then calls Notify, which saves the fairy if it is unlocked and raises
 * SelectedAvatarEvent with the unlocked flag. SelectedIndex is the only selection state and is
 * read everywhere through SelectedAvatar.
 */
using System;

public class MenuAvatarSelecter : UnityEngine.MonoBehaviour
{
    public MainMenuAvatar[] AvailableAvatars;
    public UnityEngine.Transform ReadyPosition;
    public float AvatarAdjustY = -0.5f;
    private int          SelectedIndex;
    public FairyCashPurchase FairyCashPurchaseButton;
    public Action<bool, WinxFairy> SelectedAvatarEvent;
    private FairyTemplateManager fairyTemplates;

    public MainMenuAvatar SelectedAvatar {
        get {
            // Returns null when SelectedIndex is past the end of AvailableAvatars, for example
            // index 0 with an empty array.
            return SelectedIndex < AvailableAvatars.Length ? AvailableAvatars[SelectedIndex] : null;
        }
    }

    private void Start()
    {
        fairyTemplates = new FairyTemplateManager();
        foreach (MainMenuAvatar mma in AvailableAvatars)
        {
            // A slot whose WhoAmI has no template gets no model but still takes part in selection.
            FairyTemplate fairyTemplate = fairyTemplates.getTemplate(mma.WhoAmI);
            if (fairyTemplate != null)
            {
                UnityEngine.GameObject fairyPrefab = fairyTemplate.Prefab;
                UnityEngine.GameObject currentFairy = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(fairyPrefab);
                UnityEngine.Transform fairyTrans = currentFairy.transform;
                fairyTrans.parent = mma.gameObject.transform;
                // The model sits at the slot's origin, lowered by AvatarAdjustY (default -0.5),
                // unrotated and at unit scale, so it moves with the slot when the slot swims.
                fairyTrans.localPosition = new UnityEngine.Vector3(0,AvatarAdjustY,0);
                fairyTrans.localRotation = UnityEngine.Quaternion.identity;
                fairyTrans.localScale = new UnityEngine.Vector3(1,1,1);
            }
        }
        
        // Runs after every model exists, so the avatar chosen here already carries its model when
        // it swims to ReadyPosition.
        SelectSaved();
    }

    public void SelectSaved()
    {
        if (AvailableAvatars.Length == 0) return;
        
        // Falls back to the first slot when the saved fairy matches none of them.
        SelectedIndex = 0;
        for (int i = 0; i < AvailableAvatars.Length; ++i) {
            if (AvailableAvatars[i].WhoAmI == SavedGameState.LastSelectedFairy) {
                SelectedIndex = i;
                break;
            }
        }
        ShowFairyPurchaseButton();
        
        this.Notify();
        
        this.SelectedAvatar.SwimTo(this.ReadyPosition.position, true);
    }
    
    public void Notify()
    {
        // Only unlocked fairies are stored as LastSelectedFairy, so browsing past a locked fairy
        // leaves the saved choice unchanged.
        if (SavedGameState.FairyIsUnlocked(this.SelectedAvatar.WhoAmI))
            SavedGameState.LastSelectedFairy = this.SelectedAvatar.WhoAmI;
        if (this.SelectedAvatarEvent != null)
        {
            WinxFairy curFairy = this.SelectedAvatar.WhoAmI;
            bool squirrelFairy = SavedGameState.FairyIsUnlocked(curFairy);
            this.SelectedAvatarEvent(squirrelFairy, curFairy);
        }
    }
    
    public void ShowFairyPurchaseButton(){
        bool squirrelFairy = SavedGameState.FairyIsUnlocked(this.SelectedAvatar.WhoAmI);
        if(FairyCashPurchaseButton != null){
            if(squirrelFairy){
                FairyCashPurchaseButton.Close();
            }else{
                FairyCashPurchaseButton.Open();
            }
        }
    }

    public void SelectNext()
    {
        // While the current avatar reports Locked, the call is ignored and the selection stays
        // put.
        if (!this.SelectedAvatar.Locked) {
            this.SelectedAvatar.SwimHome();
            // Wraps around: with 4 avatars, index 3 advances to (3 + 1) % 4 = 0.
            this.SelectedIndex = (this.SelectedIndex + 1) % this.AvailableAvatars.Length;
            
            this.SelectedAvatar.SwimTo(this.ReadyPosition.position, true);
            ShowFairyPurchaseButton();
            
            this.Notify();
            
            
            // Logs which fairy was shown, using the enum name as the event label, only when an
            // analytics instance exists.
            if(GoogleAnalytics.instance){
                GoogleAnalytics.instance.LogEvent("Fairy", "Show",this.SelectedAvatar.WhoAmI.ToString(), 0);
            }
        }
    }
}
