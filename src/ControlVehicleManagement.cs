/*
 * Lets the player rebind eight vehicle controls from a menu whose child buttons are named after
 * each action. On start, each button label is filled from the bindings held in
 * GlobalVehicleInputManagement.GVIM. StartAssignment launches AssignKey, which raises
 * waitingForKey and waits while OnGUI records the next pressed key, or a held shift key, in newKey
 * and lowers the flag. AssignKey then refuses Escape and F2. For any other key it writes the key
 * into the matching GVIM field, relabels any other button showing that key as "??", updates the
 * label last passed through SendText and saves the key name to PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControlVehicleManagement : MonoBehaviour 
{
    /// <summary>
    /// Latest GUI event, stored by each OnGUI call and polled by WaitForKey while a rebind waits.
    /// </summary>
    private Event keyEvent;

    /// <summary>
    /// Key captured by OnGUI during a rebind; AssignKey may replace it with a shift key before
    /// storing it.
    /// </summary>
    private KeyCode newKey;

    /// <summary>
    /// Label of the button being rebound, set through SendText and rewritten by AssignKey once the
    /// key is accepted.
    /// </summary>
    private Text buttonText;

    /// <summary>
    /// True while either shift key is held, refreshed every frame by Update and read by OnGUI,
    /// WaitForKey and AssignKey.
    /// </summary>
    private bool shiftPressed = false;
    public List<GameObject> otherMenus = new List<GameObject>();
    /// <summary>
    /// Optional warning label: it shows the reserved-key message and is hidden again after a valid
    /// key, and every use checks it for null first.
    /// </summary>
    public Text reservedButtonText;
    /// <summary>
    /// Raised by AssignKey and cleared by OnGUI once a key is captured; while it is up,
    /// StartAssignment starts no second rebind.
    /// </summary>
    private bool waitingForKey;

    public bool activatible = true;

    void Start()
    {
        // Each child whose name matches one of the eight button names gets its first Text set to
        // the name of the current KeyCode; children with other names are left as they are.
        for (int i = 0; i < transform.childCount; i++)
        {
            switch (transform.GetChild(i).name)
            {
                case "ForwardButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.forward.ToString();
                    break;

                case "BackwardButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.backward.ToString();
                    break;

                case "LeftButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.steerLeft.ToString();
                    break;

                case "RightButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.steerRight.ToString();
                    break;

                case "BrakeButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.brake.ToString();
                    break;

                case "BoostButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.boost.ToString();
                    break;

                case "DriftButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.drift.ToString();
                    break;

                case "AbilityButton":
                    transform.GetChild(i).GetComponentInChildren<Text>().text = GlobalVehicleInputManagement.GVIM.ability.ToString();
                    break;
            }
        }
    }

    /// <summary>
    /// OnGUI runs once per GUI event, possibly several times a frame, so the key comes from
    /// whichever event first passes the check while a rebind waits.
    /// </summary>
    void OnGUI()
    {

        keyEvent = Event.current;

        // Shift is detected both by polling Input and by the event's shift flag, and any one of
        // these signals is enough to take a key.
        bool leftShift = Input.GetKey(KeyCode.LeftShift);
        bool rightShift = Input.GetKey(KeyCode.RightShift);

        bool shiftFound = leftShift | rightShift;

        if(keyEvent.type == EventType.Layout && keyEvent.shift)
        {
            shiftFound = true;
        }

        if ( (keyEvent.isKey || shiftFound) || shiftPressed || keyEvent.shift)
        {
            if (waitingForKey == true)
            {
                Debug.Log("We are detecting " + keyEvent + " shift: " + keyEvent.shift);

                // A held shift key wins over the event's keyCode, with left shift checked before
                // right.
                if (leftShift)
                {
                    newKey = KeyCode.LeftShift;
                }
                else if (rightShift)
                {
                    newKey = KeyCode.RightShift;
                }
                else
                {
                    newKey = keyEvent.keyCode;
                }

                // Clearing the flag ends capture, so later events leave newKey alone until the
                // next rebind starts.
                waitingForKey = false;
            }
        }
    }

    void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            shiftPressed = true;
        }
        if (Input.GetKey(KeyCode.RightShift))
        {
            shiftPressed = true;
        }
        if (!Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
        {
            shiftPressed = false;
        }
    }


    /// <summary>
    /// Ignored while a rebind is waiting, so only one AssignKey coroutine captures keys at a time.
    /// </summary>
    public void StartAssignment(string keyName)
    {
        if (!waitingForKey)
            StartCoroutine(AssignKey(keyName));
    }


    /// <summary>
    /// AssignKey writes to whichever label was passed here last, so the clicked button's label must
    /// arrive before its key is accepted; a null label makes the assignment throw.
    /// </summary>
    public void SendText(Text text)
    {
        buttonText = text;
    }


    /// <summary>
    /// Yields one frame at a time until the stored event is a key event or carries shift, or until
    /// shift was held at the start or is flagged by shiftPressed, giving OnGUI its chance to fill
    /// newKey.
    /// </summary>
    IEnumerator WaitForKey()
    {
        bool leftShift = Input.GetKey(KeyCode.LeftShift);
        bool rightShift = Input.GetKey(KeyCode.RightShift);

        bool shiftDown = leftShift | rightShift;
        if (keyEvent.shift | shiftDown || shiftPressed)
            Debug.Log("We have shift");
        while (!keyEvent.isKey && !keyEvent.shift && !shiftDown && !shiftPressed)
            yield return null;
    }

    public IEnumerator AssignKey(string keyName)
    {
        waitingForKey = true;

        yield return WaitForKey(); //gets the KeyCode

        // Escape and F2 are refused: the warning names the key, and the coroutine ends with every
        // binding, label and saved value unchanged.
        if (newKey == KeyCode.Escape || newKey == KeyCode.F2)
        {
            if(reservedButtonText)
            {
                reservedButtonText.text = newKey +" is a reserved key!";
                reservedButtonText.gameObject.SetActive(true);
            }
            yield break;
        }
        // If shift is still held at this point, the stored key becomes that shift key, or
        // LeftShift when both are down.
        if(shiftPressed == true)
        {
            if(Input.GetKey(KeyCode.LeftShift))
            {
                newKey = KeyCode.LeftShift;
            } 
            else
            {
                newKey = KeyCode.RightShift;
            }
        }
        if (reservedButtonText)
        {
            reservedButtonText.gameObject.SetActive(false);
        }
        // Each case sets the matching GVIM field, relabels other buttons showing that key as "??",
        // updates the clicked label and saves the key name in PlayerPrefs under the case's own
        // string. Example: binding W to "brake" while Forward shows W leaves Forward labelled "??"
        // and Brake labelled W. An unlisted keyName changes nothing.
        switch (keyName)
        {
            case "forward":
                GlobalVehicleInputManagement.GVIM.forward = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.forward.ToString();
                PlayerPrefs.SetString("forward", GlobalVehicleInputManagement.GVIM.forward.ToString());
                break;

            case "backward":
                GlobalVehicleInputManagement.GVIM.backward = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.backward.ToString();
                PlayerPrefs.SetString("backward", GlobalVehicleInputManagement.GVIM.backward.ToString());
                break;

            case "steerLeft":
                GlobalVehicleInputManagement.GVIM.steerLeft = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.steerLeft.ToString();
                PlayerPrefs.SetString("steerLeft", GlobalVehicleInputManagement.GVIM.steerLeft.ToString());
                break;

            case "steerRight":
                GlobalVehicleInputManagement.GVIM.steerRight = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.steerRight.ToString();
                PlayerPrefs.SetString("steerRight", GlobalVehicleInputManagement.GVIM.steerRight.ToString());
                break;

            case "brake":
                GlobalVehicleInputManagement.GVIM.brake = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.brake.ToString();
                PlayerPrefs.SetString("brake", GlobalVehicleInputManagement.GVIM.brake.ToString());
                break;

            case "boost":
                GlobalVehicleInputManagement.GVIM.boost = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.boost.ToString();
                PlayerPrefs.SetString("boost", GlobalVehicleInputManagement.GVIM.boost.ToString());
                break;

            case "drift":
                GlobalVehicleInputManagement.GVIM.drift = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.drift.ToString();
                PlayerPrefs.SetString("drift", GlobalVehicleInputManagement.GVIM.drift.ToString());
                break;

            case "ability":
                GlobalVehicleInputManagement.GVIM.ability = newKey;
                NullifyButtonText(newKey.ToString());
                buttonText.text = GlobalVehicleInputManagement.GVIM.ability.ToString();
                PlayerPrefs.SetString("ability", GlobalVehicleInputManagement.GVIM.ability.ToString());
                break;
        }
        yield return null;
    }

    // When changing a KeyCode to a button, it must loop through the other buttons and make sure it's not being overridden
    private void NullifyButtonText(string keyName)
    {
        // Compares label text, not KeyCodes, and changes only labels. The rebound button's own
        // label also matches and is cleared, then rewritten by the caller. Every child must have a
        // Text in its hierarchy.
        foreach (Transform child in transform)
        {
            if (child.GetComponentInChildren<Text>().text == keyName)
            {
                child.GetComponentInChildren<Text>().text = "??";
            }
        }
    }
    #region Unused, was used to be able to click on the panel that would open Controls
    /// <summary>
    /// Returns true when the list is empty or none of its menus is active itself; activeSelf
    /// ignores whether their parents are active.
    /// </summary>
    private bool CheckOtherMenusOff()
    {
        if (otherMenus.Count == 0)
        {
            return true; // No other menus are active
        }
        foreach (GameObject menu in otherMenus)
        {
            if (menu.activeSelf)
            {
                return false; // Another menu is active
            }
        }
        return true; // No other menus are active
    }
    #endregion
}
