using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Top-down body of a unit: its ground position is the transform's, and YPosition is its height
/// above the ground, pulled down by gravity unless it flies. RequestMove slides the body on the
/// ground, stopped by the tile layer (unless canMoveThroughTileLayer) and kept inside the
/// prevent areas; ExternalForce (a knock-back) is added to each frame's move. From Initialize to
/// Destroy the enabled bodies are listed, for TopdownSpatialHash.
/// </summary>
public class TopdownRigidbody : MonoBehaviour
{
    public enum EHiddenType
    {
        None,
        Ghost,
    }

    /// <summary>Which sides the last move was stopped on.</summary>
    public struct CollisionInfo
    {
        public bool above, below, left, right;
        /// <summary>The layer of what stopped it.</summary>
        public int collisionLayer;
    }

    private const float Gravity = -25f;
    private const int PreventAreaCount = 5;

    private static List<TopdownRigidbody> enabledBodies;

    /// <summary>The enabled bodies, null outside Initialize..Destroy.</summary>
    public static IReadOnlyList<TopdownRigidbody> EnabledBodies => enabledBodies;

    public float gravityScale = 1f;
    public float ExternalForceDrag = 20f;
    public bool canMoveThroughTileLayer;
    public EHiddenType hiddenType;
    public CollisionInfo collisions;
    /// <summary>The server's hold on this body, on a player's.</summary>
    public PreventPositionServer preventPositionServer;

    public readonly bool[] isPreventPosition = new bool[PreventAreaCount];
    public readonly Vector2[] preventAreaBottomLeft = new Vector2[PreventAreaCount];
    public readonly Vector2[] preventAreaTopRight = new Vector2[PreventAreaCount];

    private float gravityVelocity;
    private bool isFlying;
    private readonly RaycastHit2D[] hits = new RaycastHit2D[8];

    public float YPosition { get; set; }

    public bool IsGrounded => YPosition <= 0f;

    /// <summary>The facing along x: 1 right, -1 left.</summary>
    public float Direction { get; set; } = 1f;

    public Vector2 ExternalForce { get; private set; }

    public CircleCollider2D MovementCollider => GetComponent<CircleCollider2D>();

    public static void Initialize()
    {
        enabledBodies = new List<TopdownRigidbody>();
    }

    public static void Destroy()
    {
        enabledBodies = null;
    }

    private void OnEnable()
    {
        enabledBodies?.Add(this);
    }

    private void OnDisable()
    {
        enabledBodies?.Remove(this);
    }

    private void Update()
    {
        if (ExternalForce != Vector2.zero)
        {
            RequestMove(ExternalForce * Time.deltaTime);
            if (IsGrounded)
            {
                // Friction: a body in the air keeps its push unless its unit bleeds it off.
                ExternalForce = Vector2.MoveTowards(ExternalForce, Vector2.zero, ExternalForceDrag * Time.deltaTime);
            }
        }

        if (!isFlying && (YPosition > 0f || gravityVelocity > 0f))
        {
            gravityVelocity += Gravity * gravityScale * Time.deltaTime;
            YPosition += gravityVelocity * Time.deltaTime;
            if (YPosition <= 0f)
            {
                YPosition = 0f;
                gravityVelocity = 0f;
            }
        }
    }

    /// <summary>
    /// Moves the body by delta on the ground. A tile in the way stops it short and marks the side
    /// it hit in collisions; the result is then kept inside every active prevent area.
    /// </summary>
    public void RequestMove(Vector2 delta)
    {
        collisions = default;
        Vector2 position = transform.position;
        float distance = delta.magnitude;
        if (distance > 0f && !canMoveThroughTileLayer)
        {
            CircleCollider2D movementCollider = MovementCollider;
            float radius = movementCollider ? movementCollider.radius : 0.1f;
            Vector2 offset = movementCollider ? movementCollider.offset : Vector2.zero;
            Vector2 direction = delta / distance;
            int count = Physics2D.CircleCastNonAlloc(position + offset, radius, direction, hits, distance, CombatManager.TileLayerMask);
            for (int i = 0; i < count; i++)
            {
                // A cast that starts touching a tile gives no true normal: the tile's centre tells
                // whether the move enters it or leaves it.
                Vector2 normal = hits[i].distance > 0f ? hits[i].normal : (position - (Vector2)hits[i].collider.bounds.center).normalized;
                if (hits[i].collider.gameObject == gameObject || direction.x * normal.x + direction.y * normal.y >= 0f)
                {
                    continue;
                }

                distance = Mathf.Min(distance, hits[i].distance);
                collisions.collisionLayer = hits[i].collider.gameObject.layer;
                collisions.above |= normal.y < -0.5f;
                collisions.below |= normal.y > 0.5f;
                collisions.right |= normal.x < -0.5f;
                collisions.left |= normal.x > 0.5f;
            }
            delta = direction * distance;
        }

        Vector3 moved = transform.position + (Vector3)delta;
        transform.position = ClampToPreventAreas(moved);
    }

    public void SetGravityScale(float scale)
    {
        gravityScale = scale;
    }

    public void SetGravityVelocity(float velocity)
    {
        gravityVelocity = velocity;
    }

    public void SetGravityVelocityAndScale(float velocity, float scale)
    {
        gravityVelocity = velocity;
        gravityScale = scale;
    }

    /// <summary>A flying body keeps its height; landing lets gravity act again.</summary>
    public void SetFlyState(bool fly)
    {
        isFlying = fly;
        gravityVelocity = 0f;
    }

    /// <summary>Sets the knock-back; a direction with x also turns the body to face along it.</summary>
    public void SetExternalForce(Vector2 force, bool changeDirection = true)
    {
        ExternalForce = force;
        if (changeDirection && Mathf.Abs(force.x) > 0.01f)
        {
            Direction = -Mathf.Sign(force.x);
        }
    }

    /// <summary>Keeps the body inside the box [bottomLeft, topRight] until ResetPreventPosition(index).</summary>
    public void PreventPosition(int index, Vector2 bottomLeft, Vector2 topRight)
    {
        isPreventPosition[index] = true;
        preventAreaBottomLeft[index] = bottomLeft;
        preventAreaTopRight[index] = topRight;
        transform.position = ClampToPreventAreas(transform.position);
    }

    public void ResetPreventPosition(int index)
    {
        isPreventPosition[index] = false;
    }

    /// <summary>The point moved into every active prevent area.</summary>
    public Vector3 ClampToPreventAreas(Vector3 position)
    {
        for (int i = 0; i < PreventAreaCount; i++)
        {
            if (isPreventPosition[i])
            {
                position.x = Mathf.Clamp(position.x, preventAreaBottomLeft[i].x, preventAreaTopRight[i].x);
                position.y = Mathf.Clamp(position.y, preventAreaBottomLeft[i].y, preventAreaTopRight[i].y);
            }
        }
        return position;
    }
}
