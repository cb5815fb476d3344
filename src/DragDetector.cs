using System;
using UnityEngine;

public class DragDetector : MonoBehaviour
{
    /// <summary>
    /// Measured in screen pixels between consecutive frames, not from the press point, so a slow
    /// drag can stay under the threshold.
    /// </summary>
    public float dragThreshold = 2f;
    private bool isDragging = false;
    private Vector3 lastMousePosition;

    // Notikumi, lai informētu par drag darbībām
    public static event Action OnDragStarted;
    public static event Action OnDragging;
    public static event Action OnDragEnded;

    void Update()
    {
        // Pārbauda, vai tiek turēts kreiso klikšķis
        if (Input.GetMouseButtonDown(0))
        {
            lastMousePosition = Input.mousePosition; // Saglabā sākotnējo pozīciju
            isDragging = false; // Iestata sākotnējo dragging stāvokli uz 'false'
        }

        // Pārbauda, vai peles poga tiek turēta
        if (Input.GetMouseButton(0))
        {
            Vector3 mouseDelta = Input.mousePosition - lastMousePosition; // Aprēķina peles zīmētā attāluma izmaiņas

            // Ja peles zīmētais attālums ir lielāks par dotā attāluma robežu un mēs vēl neesam sākuši dragging
            if (!isDragging && mouseDelta.magnitude > dragThreshold)
            {
                isDragging = true; // Iestata dragging stāvokli uz 'true'
                OnDragStarted?.Invoke(); // Izsauc OnDragStarted notikumu
            }

            // Ja pašlaik ir dragging, izsauc OnDragging notikumu
            if (isDragging)
            {
                OnDragging?.Invoke();
            }

            // Updated every held frame, which is why the threshold is a per-frame speed rather
            // than a total distance.
            lastMousePosition = Input.mousePosition; // Atjaunina lastMousePosition mainīgo ar jauno peles pozīciju
        }

        if(Input.GetMouseButtonUp(0))
        {
            // izsauc OnDragEnded notikumu, ja dragging ir beidzies
            if (isDragging)
            {
                // OnDragEnded fires only if a drag actually started, so a plain click produces no
                // drag events.
                OnDragEnded?.Invoke();
            }
            isDragging = false;
        }
    }
}
