/*
 * Adds NumToAdd to the saved currency balance each time OnClick runs, saving at once.
 */
using UnityEngine;

public class TestAddNGems : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
    }

    public int NumToAdd = 10;

    public void OnClick()
    {
        SavedGameState.AddCurrency(NumToAdd);
    }
}
