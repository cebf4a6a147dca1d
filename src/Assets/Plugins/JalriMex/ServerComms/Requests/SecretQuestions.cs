/*
 * Delivers DBSecretQuestion rows to event handlers; the list passed in is stored as is, without
 * copying.
 */
using System;
using System.Collections.Generic;

namespace Gallanix.ServerComms
{
  public class SecretQuestionsArgs : EventArgs
  {
    public readonly List<DBSecretQuestion> QuestionList;
    public SecretQuestionsArgs(List<DBSecretQuestion> questionList)
    {
      QuestionList = questionList;
    }
  }
}
