/*
 * Makes a button toggle the video list between ascending and descending order for one sort field.
 * On click it first shows every arrow in the shared group. If ActionController's current sort is
 * already this field's ascending value, it requests the descending value and hides the top arrow.
 * Otherwise it requests the ascending value and hides the down arrow.
 */
using UnityEngine;
using UnityEngine.UI;

public class SortControll : MonoBehaviour
{
    /// <summary>
    /// Each field maps to an ascending member and a _DESC member of ActionController.videoSort.
    /// </summary>
    public enum typeSort {
        DATE,
        NAME,
        PRICE,
    }
    public ActionController actionController;
    public typeSort thisSort;
    public GameObject arrowTop;
    public GameObject arrowDown;
    public GameObject[] allArrows;

    // Start is called before the first frame update
    void Start()
    {
        gameObject.GetComponent<Button>().onClick.AddListener(TaskOnClick);
    }

    private void TaskOnClick()
    {
        // All arrows are shown first, so only this button's one hidden arrow marks the current
        // order.
        foreach (GameObject arrow in allArrows) {
            arrow.SetActive(true);
        }

        switch (thisSort) {
            case typeSort.DATE:
                // Only the ascending value toggles to descending. From DATE_DESC or another field
                // the click sets DATE, so repeated clicks cycle DATE, DATE_DESC, DATE.
                if (actionController.sortCurrent == ActionController.videoSort.DATE) {
                    arrowTop.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.DATE_DESC);
                } else {
                    arrowDown.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.DATE);
                }
                break;
            case typeSort.NAME:
                if (actionController.sortCurrent == ActionController.videoSort.NAME) {
                    arrowTop.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.NAME_DESC);
                } else {
                    arrowDown.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.NAME);
                }
                break;
            case typeSort.PRICE:
                if (actionController.sortCurrent == ActionController.videoSort.PRICE) {
                    arrowTop.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.PRICE_DESC);
                } else {
                    arrowDown.SetActive(false);
                    actionController.ChangeSort((int)ActionController.videoSort.PRICE);
                }
                break;
        }
    }
}
