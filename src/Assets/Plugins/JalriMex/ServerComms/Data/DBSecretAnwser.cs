/*
 * Holds one secret answer row; defaultText becomes Text, and id, status and registration time are
 * read-only to other classes.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBSecretAnwser
  {

    /// <summary>
    /// Structure for secret answers in DB
    /// </summary>
    public DBSecretAnwser(int answerId, string defaultText, bool status, DateTime registrationTime)
    {
      AnswerId = answerId;
      Text = defaultText;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int AnswerId { get; private set; }
    public string Text { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
