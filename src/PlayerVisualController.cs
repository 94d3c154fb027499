/*
 * Drives the animator's die, respawn, moving and shooting parameters, and mirrors the visuals
 * toward the direction of motion.
 */
using UnityEngine;

/// <summary>
/// The player's looks: the animator's state and the side the visuals face.
/// </summary>
public class PlayerVisualController : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private Transform visuals;

    private Vector3 originalScale;

    private void Awake()
    {
        // The scale at start is kept so that flipping changes only the sign of x and never loses
        // the set size.
        originalScale = visuals.localScale;
    }

    public void TriggerDieAnimation()
    {
        animator.SetTrigger("Die");
    }

    public void TriggerRespawnAnimation()
    {
        animator.SetTrigger("Respawn");
    }

    public void RendererVisuals(Vector2 velocity, bool isShooting)
    {
        animator.SetBool("IsMoving", Mathf.Abs(velocity.x) > 0.1f);
        animator.SetBool("IsShooting", isShooting);
    }

    public void UpdateScaleTransforms(Vector2 velocity)
    {
        // Speeds within 0.1 either way leave the facing unchanged, so the player keeps looking the
        // way they last moved.
        if (velocity.x > 0.1f)
        {
            visuals.localScale = originalScale;
        }
        else if (velocity.x < -0.1f)
        {
            visuals.localScale = new Vector3(-originalScale.x, originalScale.y, originalScale.z);
        }
    }
}
