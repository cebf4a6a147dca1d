/*
 * Holds one secret question row shaped like DBSecretAnwser; defaultText becomes Text, and each
 * value is set once by the constructor.
 */
using System;

namespace Gallanix.ServerComms
{
  public class DBSecretQuestion
  {

    /// <summary>
    /// Structure for secret questions in DB
    /// </summary>
    public DBSecretQuestion(int questionId, string defaultText, bool status, DateTime registrationTime)
    {
      QuestionId = questionId;
      Text = defaultText;
      Status = status;
      RegistrationTime = registrationTime;
    }

    public int QuestionId { get; private set; }
    public string Text { get; private set; }
    public bool Status { get; private set; }
    public DateTime RegistrationTime { get; private set; }
  }
}
