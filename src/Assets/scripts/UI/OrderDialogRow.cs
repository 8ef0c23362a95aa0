/*
 * Lets the user reorder the rows of an OrderDialog by dragging one vertically. While a row is held
 * it follows the pointer inside the dialog's minY–maxY band. When it comes within 30% of the row
 * spacing of a row whose ID is one above or below, the two rows swap IDs and the dialog calls
 * resort. During a drag every row stores the dragged row's ID in listenToSwapID; each row's Update
 * uses it to decide whether to test for a swap and whether to ease toward targetY.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;



public class OrderDialogRow : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    Canvas canvas;
    [HideInInspector]
    public OrderDialog orderDialog;
    Vector3 startPos;
    public int ID;
    private int listenToSwapID;
    private float oneDistance;
    public float targetY;

    void Start()
    {
        canvas = orderDialog.GetComponentInChildren<Canvas>();
        targetY = transform.position.y;
        // The spacing between the first two rows is the unit for the swap threshold, so rows must
        // have at least two entries.
        oneDistance = Math.Abs(orderDialog.rows[0].transform.position.y - orderDialog.rows[1].transform.position.y);
    }
    public void OnBeginDrag(PointerEventData eventData)
    {
        startPos = this.transform.position;
        // Every row gets the dragged ID, this one included, so the dragged row's own Update sees
        // listenToSwapID == ID and skips easing while it is held.
        for (int i = 0; i < orderDialog.rows.Length; i++)
        {
            orderDialog.rows[i].gameObject.GetComponent<OrderDialogRow>().listenToSwapID = ID;

        }
    }
    public void OnDrag(PointerEventData eventData)
    {
        if (canvas.worldCamera)
        {
            Vector3 worldPos = canvas.worldCamera.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, canvas.planeDistance));

            // The row keeps its starting x and is clamped between minY and maxY, so the drag moves
            // it only vertically within the list.
            worldPos.x = startPos.x;
            worldPos.y = Mathf.Min(worldPos.y, orderDialog.maxY);
            worldPos.y = Mathf.Max(worldPos.y, orderDialog.minY);
            transform.position = worldPos;

        }
    }
    public void OnEndDrag(PointerEventData eventData)
    {
        for (int i = 0; i < orderDialog.rows.Length; i++)
        {
            orderDialog.rows[i].gameObject.GetComponent<OrderDialogRow>().listenToSwapID = -1;

        }
    }
    // Update is called once per frame
    void Update()
    {
        // Only rows whose ID is next to the dragged ID test for a swap, and rows[listenToSwapID]
        // is treated as the dragged row, so IDs also serve as indices into rows. With oneDistance
        // 100, the swap fires once the two rows are less than 30 units apart.
        if (listenToSwapID != -1 && Mathf.Abs(listenToSwapID - ID) == 1)
        {
            GameObject otherRow = orderDialog.rows[listenToSwapID].gameObject;
            float minusY = otherRow.transform.position.y - transform.position.y;
            if (Math.Abs(minusY) < oneDistance * 0.3f)
            {
                // The IDs trade places before resort so the dialog sorts by the new order.
                // listenToSwapID is then reset to the dragged row's new ID, so later swaps and the
                // easing skip still follow the held row.
                int tempID = ID;
                ID = listenToSwapID;
                otherRow.GetComponent<OrderDialogRow>().ID = tempID;
                orderDialog.resort();
                for (int i = 0; i < orderDialog.rows.Length; i++)
                {
                    orderDialog.rows[i].gameObject.GetComponent<OrderDialogRow>().listenToSwapID = otherRow.GetComponent<OrderDialogRow>().ID;

                }
            }
        }
        // A row not being dragged halves its gap to targetY each frame and snaps once it is under
        // 0.01. For example, a gap of 8 becomes 4, then 2, and so on.
        if (listenToSwapID != ID)
        {
            if (Mathf.Abs(transform.position.y - targetY) < 0.01f)
            {
                Vector3 position = transform.position;
                position.y = targetY;
                transform.position = position;
            }
            else
            {
                Vector3 position = transform.position;
                position.y += (targetY - position.y) * 0.5f;
                transform.position = position;
            }
        }
    }
}
