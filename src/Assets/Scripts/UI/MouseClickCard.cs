/*
 * Turns left mouse button input into MouseDown, MouseDrag and MouseUp messages, sent to the
 * frontmost 2D collider under the cursor. The button state is checked in that order each frame, so
 * the frame in which the button goes down sends only MouseDown. GetFrontmostRaycastHit chooses
 * among all hits by the largest parent instance ID, and then by the highest sibling index under
 * that parent. Receivers get the result struct as the message argument. When no collider is hit,
 * nothing is sent.
 */
using UnityEngine;


public class MouseClickCard : MonoBehaviour
{
    
    private GameObject leftClickedObject = null;

    private GameObject draggedObject = null;

    private GetFrontmostRaycastHitResult frontmostRaycastHit;
    public struct GetFrontmostRaycastHitResult
    {
        public RaycastHit2D rayCastHit2D;
        public bool nothingClicked;
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            frontmostRaycastHit = GetFrontmostRaycastHit();
            if (!frontmostRaycastHit.nothingClicked)
            {
                leftClickedObject = frontmostRaycastHit.rayCastHit2D.collider.gameObject;
                // DontRequireReceiver lets an object without a MouseDown method be hit without an
                // error.
                leftClickedObject.SendMessage("MouseDown", frontmostRaycastHit, SendMessageOptions.DontRequireReceiver);
            }
           
        }
        else if (Input.GetMouseButton(0))
        {
            frontmostRaycastHit = GetFrontmostRaycastHit();
            if (!frontmostRaycastHit.nothingClicked)
            {
                draggedObject = frontmostRaycastHit.rayCastHit2D.collider.gameObject;
                draggedObject.SendMessage("MouseDrag", frontmostRaycastHit, SendMessageOptions.DontRequireReceiver);
            }
           
        }
        else if (Input.GetMouseButtonUp(0))
        {
            frontmostRaycastHit = GetFrontmostRaycastHit();
            if (!frontmostRaycastHit.nothingClicked)
            {
                draggedObject = frontmostRaycastHit.rayCastHit2D.collider.gameObject;
                draggedObject.SendMessage("MouseUp", frontmostRaycastHit, SendMessageOptions.DontRequireReceiver);
            }   
        }
    }
    GetFrontmostRaycastHitResult GetFrontmostRaycastHit()
    {
        GetFrontmostRaycastHitResult getFrontmostRaycastHitResult = new GetFrontmostRaycastHitResult();
        Vector3 mousePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        // A linecast from a point to the same point returns every collider that contains that
        // point.
        RaycastHit2D[] raycastHits = Physics2D.LinecastAll(mousePos, mousePos);
        int frontMostCardParent = -1;
        int frontMostCardLastChild = 0;
        int frontMostCardLastCardIndex = 0;

        int[] frontMostCardHolderIndexes = new int[raycastHits.Length];
        int[] frontMostCardIndexes = new int[raycastHits.Length];


        if (raycastHits.Length > 0)
        {
            Transform card;
            for (int i = 0; i < raycastHits.Length; i++)
            {
                card = raycastHits[i].collider.transform;
                // Every hit collider must have a parent transform, because parent is read here
                // without a check.
                frontMostCardHolderIndexes[i] = card.transform.parent.GetInstanceID();
                frontMostCardIndexes[i] = card.transform.GetSiblingIndex();
            }

            //find card holder
            for (int i = 0; i < frontMostCardHolderIndexes.Length; i++)
            {
                // Keeps the largest parent instance ID. For example, hits with IDs 120, -40 and
                // 300 end with 300. The == -1 test also lets the first hit win when its ID is
                // below -1.
                if (frontMostCardHolderIndexes[i] >= frontMostCardParent || frontMostCardParent == -1)
                {
                    frontMostCardParent = frontMostCardHolderIndexes[i];
                }
            }

            //find the biggest number between card index array.
            //Index number never overlaps on the same card holder.
            for (int i = 0; i < frontMostCardIndexes.Length; i++)
            {
                // Only hits under the chosen parent compete here, and >= lets a later hit win a
                // tie. With sibling indexes 2 and 5 under that parent, the hit at index 5 is
                // returned.
                if (frontMostCardIndexes[i] >= frontMostCardLastChild && frontMostCardHolderIndexes[i] == frontMostCardParent)
                {
                    frontMostCardLastChild = frontMostCardIndexes[i];
                    frontMostCardLastCardIndex = i;
                }
            }

            getFrontmostRaycastHitResult.rayCastHit2D = raycastHits[frontMostCardLastCardIndex];
            getFrontmostRaycastHitResult.nothingClicked = false;

            return getFrontmostRaycastHitResult;

        }
        else
        {
            // rayCastHit2D stays at its default value in this branch, so callers test
            // nothingClicked before using it.
            getFrontmostRaycastHitResult.nothingClicked = true;

            return getFrontmostRaycastHitResult;
        }
    }
}
