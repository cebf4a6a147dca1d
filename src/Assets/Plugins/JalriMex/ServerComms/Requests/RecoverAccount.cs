/*
 * Carries account recovery data to event handlers: a user id and name, a secret question id, one
 * answer string and a list of answer strings. Every value is stored as passed, and the list is not
 * copied.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class RecoverBeginArgs : EventArgs
  {
    public readonly int UserId;
    public readonly string Username;
    public readonly int SecretQuestionId;
    public readonly string SecretAnswer;
    public readonly List<string> AnswerList;
    public RecoverBeginArgs(int userId, string username, int secretQuestionId, string secretAnswer, List<string> answerList)
    {
      UserId = userId;
      Username = username;
      SecretQuestionId = secretQuestionId;
      SecretAnswer = secretAnswer;
      AnswerList = answerList;
    }
  }
}
