using UnityEngine;

public class FollowSmoothDamp : MonoBehaviour
{
    // Parenta transform
    public Transform parentTransform;
    
    // Sākotnējais attālums no parenta
    public Vector3 targetOffset;

    public float speed = 0.12f;

    public bool flipHorizontal;
    
    // Global mouse position
    private Vector2 globalMousePos;

    private void OnEnable()
    {
        MouseHook.OnGlobalMouseMove += GlobalMousePosition;
    }

    private void OnDisable()
    {
        MouseHook.OnGlobalMouseMove -= GlobalMousePosition;
    }

    void Update()
    {
        // Lerp factor is speed times deltaTime, so at 0.12 and 60 FPS each frame closes about 0.2%
        // of the gap.
        Vector2 move = Vector2.Lerp(transform.position, parentTransform.position + targetOffset, speed * Time.deltaTime);
        transform.position = move;

        FlipTargetOffsetTowardsMouse();
    }
    public void FlipTargetOffset(bool left)
    {
        targetOffset.Set(!left ? Mathf.Abs(targetOffset.x) : -Mathf.Abs(targetOffset.x), targetOffset.y, 0);
    }

    void GlobalMousePosition(int x, int y)
    {
        // Raised on the hook thread, so the position is set on the main thread.
        MainThreadDispatcher.Enqueue(() =>
        {
            globalMousePos.x = x;
            // Hook coordinates have their origin at the top, so y is flipped to match Unity's
            // bottom-origin screen space.
            globalMousePos.y = Screen.height - y;
        });
    }

    void FlipTargetOffsetTowardsMouse()
    {
        // Ja vēlamies apgriezt peles pozīciju atkarībā no kreisās puses un labās puses
        if (flipHorizontal)
        {
            // The global hook position is used outside the editor because Input.mousePosition may
            // not update while another window has focus.
            Vector3 worldMousePosition = Camera.main.ScreenToWorldPoint(Application.isEditor ? Input.mousePosition : globalMousePos);
            // The offset points away from the cursor, keeping the follower on the far side of its
            // parent from the mouse.
            targetOffset.Set(worldMousePosition.x < transform.position.x ? Mathf.Abs(targetOffset.x) : -Mathf.Abs(targetOffset.x), targetOffset.y, 0);
        }
    }
}
