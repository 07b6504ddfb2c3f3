/*
 * Shrinks whatever physical object sits in a quick-belt slot and freezes its physics, then undoes
 * both when it leaves. LateUpdate compares the slot's current object with the one it last handled.
 * On any change it first restores the old object, then scales and freezes the new one.
 * ScaleCurrentObject records the original scale and each body's kinematic flag and local pose, and
 * RestoreState writes them back and clears them, so the two must alternate.
 */
using System.Collections.Generic;
using UnityEngine;
using FistVR;

public class QBScaler : MonoBehaviour
{
    [Tooltip("The QuickBelt slot component to monitor.")]
    public FVRQuickBeltSlot Slot;

    [Tooltip("Enables verbose console logging for debugging.")]
    public bool EnableDebugLogging = false;

    [Tooltip("Scale multiplier applied to the slotted physical object.")]
    public float ScaleMultiplier = 0.5f;

    private FVRPhysicalObject m_currentPhysObj;
    private Rigidbody m_rootRigidbody;
    /// <summary>
    /// Kinematic flag of the root body before freezing, written back on restore.
    /// </summary>
    private bool m_originalRootKinematic;

    /// <summary>
    /// Snapshot of one non-root body, taken before it is frozen so that restore can put it back.
    /// </summary>
    private struct ChildRigidbodyState
    {
        public Rigidbody Rigidbody;
        public bool OriginalKinematic;
        public Vector3 OriginalLocalPosition;
        public Quaternion OriginalLocalRotation;
    }

    private List<ChildRigidbodyState> m_trackedChildren = new List<ChildRigidbodyState>();
    private Vector3 m_originalScale;
    /// <summary>
    /// True between a scale and its restore; it gates RestoreState in LateUpdate, OnDisable and
    /// OnDestroy.
    /// </summary>
    private bool m_isScaled = false;

    private void Awake()
    {
        if (Slot == null)
        {
            // Falls back to a slot on the same GameObject when none is assigned.
            Slot = GetComponent<FVRQuickBeltSlot>();
        }
    }

    private void LateUpdate()
    {
        if (Slot == null) return;

        // Taking an object out makes CurObject null, so only the restore runs. Swapping one object
        // for another restores and then scales within the same frame.
        if (Slot.CurObject != m_currentPhysObj)
        {
            if (m_isScaled)
            {
                RestoreState();
            }

            if (Slot.CurObject != null)
            {
                ScaleCurrentObject();
            }
        }
    }

    private void ScaleCurrentObject()
    {
        m_currentPhysObj = Slot.CurObject;
        m_originalScale = m_currentPhysObj.transform.localScale;

        if (EnableDebugLogging)
        {
            Debug.Log("[QBScaler] Firearm entered slot: " + m_currentPhysObj.name + ". Freezing kinematics and scaling.");
        }

        // Falls back to a Rigidbody on the object itself when RootRigidbody is empty.
        m_rootRigidbody = m_currentPhysObj.RootRigidbody;
        if (m_rootRigidbody == null)
        {
            m_rootRigidbody = m_currentPhysObj.GetComponent<Rigidbody>();
        }

        if (m_rootRigidbody != null)
        {
            m_originalRootKinematic = m_rootRigidbody.isKinematic;
            // Velocities are zeroed before switching to kinematic so that no motion carries into
            // the frozen state.
            m_rootRigidbody.velocity = Vector3.zero;
            m_rootRigidbody.angularVelocity = Vector3.zero;
            m_rootRigidbody.isKinematic = true;
        }

        // Includes inactive children. The root body is skipped because its state is kept
        // separately.
        Rigidbody[] childRbs = m_currentPhysObj.GetComponentsInChildren<Rigidbody>(true);
        for (int i = 0; i < childRbs.Length; i++)
        {
            Rigidbody childRb = childRbs[i];
            if (childRb != null && childRb != m_rootRigidbody)
            {
                ChildRigidbodyState state = new ChildRigidbodyState
                {
                    Rigidbody = childRb,
                    OriginalKinematic = childRb.isKinematic,
                    OriginalLocalPosition = childRb.transform.localPosition,
                    OriginalLocalRotation = childRb.transform.localRotation
                };
                m_trackedChildren.Add(state);

                childRb.velocity = Vector3.zero;
                childRb.angularVelocity = Vector3.zero;
                childRb.isKinematic = true;
            }
        }

        if (m_currentPhysObj.DependantRBs != null)
        {
            for (int i = 0; i < m_currentPhysObj.DependantRBs.Length; i++)
            {
                Rigidbody depRb = m_currentPhysObj.DependantRBs[i];
                // Bodies already captured from the hierarchy are skipped. A second snapshot would
                // record the frozen kinematic flag and, being restored later in the list, would
                // leave the body kinematic.
                if (depRb != null && depRb != m_rootRigidbody && !IsAlreadyTracked(depRb))
                {
                    ChildRigidbodyState state = new ChildRigidbodyState
                    {
                        Rigidbody = depRb,
                        OriginalKinematic = depRb.isKinematic,
                        OriginalLocalPosition = depRb.transform.localPosition,
                        OriginalLocalRotation = depRb.transform.localRotation
                    };
                    m_trackedChildren.Add(state);

                    depRb.velocity = Vector3.zero;
                    depRb.angularVelocity = Vector3.zero;
                    depRb.isKinematic = true;
                }
            }
        }

        // Scale is relative to the recorded scale: (1, 1, 1) with the default 0.5 becomes (0.5,
        // 0.5, 0.5).
        m_currentPhysObj.transform.localScale = m_originalScale * ScaleMultiplier;
        m_isScaled = true;
    }

    private bool IsAlreadyTracked(Rigidbody rb)
    {
        for (int i = 0; i < m_trackedChildren.Count; i++)
        {
            if (m_trackedChildren[i].Rigidbody == rb)
            {
                return true;
            }
        }
        return false;
    }

    private void RestoreState()
    {
        if (EnableDebugLogging)
        {
            Debug.Log("[QBScaler] Restoring native scale and joint kinematics.");
        }

        // If the object has been destroyed, its bodies are not touched, but the tracking state
        // below is still cleared so the next object starts fresh.
        if (m_currentPhysObj != null)
        {
            m_currentPhysObj.transform.localScale = m_originalScale;

            for (int i = 0; i < m_trackedChildren.Count; i++)
            {
                ChildRigidbodyState state = m_trackedChildren[i];
                // Only bodies still under the object get their pose back; every body gets its
                // kinematic flag back, so dependant bodies outside the hierarchy are not left frozen.
                if (state.Rigidbody != null)
                {
                    if (state.Rigidbody.transform.IsChildOf(m_currentPhysObj.transform))
                    {
                        state.Rigidbody.transform.localPosition = state.OriginalLocalPosition;
                        state.Rigidbody.transform.localRotation = state.OriginalLocalRotation;
                    }
                    state.Rigidbody.velocity = Vector3.zero;
                    state.Rigidbody.angularVelocity = Vector3.zero;
                    state.Rigidbody.isKinematic = state.OriginalKinematic;
                }
            }

            if (m_rootRigidbody != null)
            {
                m_rootRigidbody.velocity = Vector3.zero;
                m_rootRigidbody.angularVelocity = Vector3.zero;
                m_rootRigidbody.isKinematic = m_originalRootKinematic;
            }
        }

        m_trackedChildren.Clear();
        m_rootRigidbody = null;
        m_currentPhysObj = null;
        m_isScaled = false;
    }

    /// <summary>
    /// Restores on disable and on destroy so the object is not left shrunk and frozen once this
    /// component stops running.
    /// </summary>
    private void OnDisable()
    {
        if (m_isScaled)
        {
            RestoreState();
        }
    }

    private void OnDestroy()
    {
        if (m_isScaled)
        {
            RestoreState();
        }
    }
}
