/*
 * Passes a list of DBSecretAnwser rows to event handlers, holding the caller's list by reference.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class SecretAnswersArgs : EventArgs
  {
    public readonly List<DBSecretAnwser> AnswerList;
    public SecretAnswersArgs(List<DBSecretAnwser> answerList)
    {
      AnswerList = answerList;
    }
  }
}
