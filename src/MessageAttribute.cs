/*
 * A Unity PropertyAttribute that stores one message string for the field it marks.
 */
using UnityEngine;

public class MessageAttribute : PropertyAttribute
{
    public string message;

    public MessageAttribute(string message)
    {
        this.message = message;
    }
}
