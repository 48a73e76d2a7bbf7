using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Name-based broadcast: every subscribed GameObject receives SendMessage, and a missing receiver
/// method is ignored silently.
/// </summary>
public class GameUtility
{

  /// <summary>
  /// The capacity only preallocates; the list grows past 100.
  /// </summary>
  static List<GameObject> Subscribers = new List<GameObject>(100); //objects that get events
  static bool Iterating = false; // are we iteration over all the subscribers

  /// <summary>
  /// Broadcast all objects listening to the system.
  /// </summary>
  /// <param name="name">Name.</param>
  /// <param name="args">Arguments.</param>
  public static void BroadcastMessage(string name, MessageHandler args)
  {
    // While this is set, subscribing or unsubscribing throws, because changing Subscribers inside
    // the foreach would invalidate the enumerator. A broadcast from a receiver keeps it set, and
    // a receiver that throws does not leave it set.
    bool wasIterating = Iterating;
    Iterating = true;
    try
    {
      foreach (GameObject subscriber in Subscribers)
      {
        subscriber.SendMessage(name, args, SendMessageOptions.DontRequireReceiver);
      }
    }
    finally
    {
      Iterating = wasIterating;
    }
  }

  /// <summary>
  /// Send the message to the receiver object
  /// </summary>
  /// <param name="receiver">Receiver.</param>
  /// <param name="name">Name.</param>
  /// <param name="args">Arguments.</param>
  public static void SendMessage(GameObject receiver, string name, MessageHandler args)
  {
    receiver.SendMessage(name, args, SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Send the message to the specific type of object
  /// </summary>
  /// <param name="type">Type.</param>
  /// <param name="name">Name.</param>
  /// <param name="args">Arguments.</param>
  public static void SendMessage(System.Type type, string name, MessageHandler args)
  {
    //locate all objects of this type and send them a message
    Object[] objects = Object.FindObjectsOfType(type);
    if (objects != null)
    {
      foreach (Object obj in objects)
      {
        Component component = obj as Component;
        // Components are mapped to their GameObject, which delivers the message to all of its
        // components. Two matching components on one object cause two deliveries.
        GameObject receiver = (component != null) ? component.gameObject : obj as GameObject;
        if (receiver != null)
        {
          SendMessage(receiver, name, args);
        }
      }
    }
  }

  /// <summary>
  /// Adds the object to the message system
  /// </summary>
  /// <param name="subscriber">Subscriber.</param>
  public static void SubscribeToMessages(GameObject subscriber)
  {
    //add to the message system, if its not already there
    if (subscriber == null)
    {
      throw new System.Exception("The subscriber is null!");
    }
    // Null throws, and an object already subscribed is not added again.
    if (!Iterating && !Subscribers.Contains(subscriber))
    {
      Subscribers.Add(subscriber);
    }
    else if (Iterating)
    {
      throw new System.Exception("Unable to subscribe to messages while broadcasting a message");
    }
  }

  /// <summary>
  /// Removes an object from the subscriber list
  /// </summary>
  /// <param name="subscriber">Subscriber.</param>
  public static void UnsubscribeFromMessages(GameObject subscriber)
  {
    //remove from th message system
    if (!Iterating)
    {
      // Removing an object that was never subscribed does nothing.
      Subscribers.Remove(subscriber);
    }
    else
    {
      throw new System.Exception("Unable to unsubscribe from message while broadcasting a message");
    }
  }

  /// <summary>
  /// Prints the stats.
  /// </summary>
  public static void PrintStats()
  {
    Debug.Log("Message subscritions: " + Subscribers.Count);
  }
}
