/*
 * Test harness for the server communication singleton. It attaches handlers to the username,
 * countries, questions and answers events while enabled and detaches the same handlers when
 * disabled. Ticking requestQuestionsNow fires one question request from Update. Success handlers
 * log the returned data, and any failure logs its error code and message. The lists are logged
 * through coroutines so the output is spread over several frames.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using TelneRen.Utils;
using Gallanix.ServerComms;

public class ServerCommsTest : MonoBehaviour {

    /// <summary>
    /// Inspector toggle that Update reads once and then resets, so each tick sends exactly one
    /// request.
    /// </summary>
    public bool requestQuestionsNow;

    /// <summary>
    /// All four failure events share GenericErrorEvent, so any error looks the same in the log
    /// apart from its code and message.
    /// </summary>
    private void OnEnable()
    {
        MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameSuccess += OnValidateUsernameSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameFailed += GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesSuccess += OnRequestCountriesSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesFailed += GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsSuccess += OnRequestQuestionsSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsFailed += GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestAnswersSuccess += OnRequestAnswersSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestAnswersFailed += GenericErrorEvent;
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable. Otherwise the singleton's events would keep
    /// delegates pointing at this disabled component.
    /// </summary>
    private void OnDisable()
    {
        MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameSuccess -= OnValidateUsernameSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnValidateUserNameFailed -= GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesSuccess -= OnRequestCountriesSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestCountriesFailed -= GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsSuccess -= OnRequestQuestionsSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestQuestionsFailed -= GenericErrorEvent;

        MonoSingleton<ServerCommsManager>.Instance.OnRequestAnswersSuccess -= OnRequestAnswersSuccess;
        MonoSingleton<ServerCommsManager>.Instance.OnRequestAnswersFailed -= GenericErrorEvent;
    }

    private void Update()
    {
        if (requestQuestionsNow)
        {
            MonoSingleton<ServerCommsManager>.Instance.RequestQuestions();

            // Clearing the flag stops the request from repeating on every frame.
            requestQuestionsNow = false;
        }
    }

    private void OnValidateUsernameSuccess(object sender, EventArgs args)
    {
        Debug.Log("Success");
    }

    private void GenericErrorEvent(object sender, ResponseErrorArgs args)
    {
        Debug.Log("Error: " + args.ErrorCode + " Message: " + args.ErrorMessage);
    }

    private void OnRequestCountriesSuccess(object sender, CountryArgs args)
    {
        StartCoroutine(PrintCountriesCoroutine(args));
    }

    /// <summary>
    /// Yields after each country, so one frame logs one country and all its states. Three countries
    /// take three frames.
    /// </summary>
    private IEnumerator PrintCountriesCoroutine(CountryArgs args)
    {
        foreach(var country in args.CountryList)
        {
            Debug.Log(string.Format("{0} - {1} - {2} - {3}", country.CountryId, country.Name, country.Status, country.RegistrationTime));

            foreach(var state in country.States)
            {
                Debug.Log(string.Format("{0} - {1} - {2} - {3}", state.StateId, state.Name, state.Status, state.RegistrationTime));
            }
            yield return null;
        }
    }

    private void OnRequestQuestionsSuccess(object sender, SecretQuestionsArgs args)
    {
        StartCoroutine(PrintQuestionsCoroutine(args));
    }

    /// <summary>
    /// Logs one question per frame. The answers coroutine below works the same way.
    /// </summary>
    private IEnumerator PrintQuestionsCoroutine(SecretQuestionsArgs args)
    {
        foreach(var question in args.QuestionList)
        {
            Debug.Log(string.Format("{0} - {1}", question.QuestionId, question.Text));
            yield return null;
        }
    }

    private void OnRequestAnswersSuccess(object sender, SecretAnswersArgs args)
    {
        StartCoroutine(PrintAnswersCoroutine(args));
    }

    private IEnumerator PrintAnswersCoroutine(SecretAnswersArgs args)
    {
        foreach(var answer in args.AnswerList)
        {
            Debug.Log(string.Format("{0} - {1}", answer.AnswerId, answer.Text));
            yield return null;
        }
    }
}
