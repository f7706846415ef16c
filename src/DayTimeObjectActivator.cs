/*
 * Each time it is enabled, sets every listed object to its active flag if the day cycle's current
 * time is in [startTime, endTime), otherwise to the opposite. The window does not wrap, so start
 * 0.8 with end 0.2 never matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DayTimeObjectActivator : MonoBehaviour
{
    [Serializable]
    public class ConnectData
    {
        public GameObject obj;
        public bool active = true;
    }

    public List<ConnectData> connectDatas = new List<ConnectData>();
    [Range(0f, 1f)]
    public float startTime;
    [Range(0f, 1f)]
    public float endTime = 1f;

    private void OnEnable()
    {
        float start = startTime;
        float end = endTime;

        var time = GameCamera.Instance.sunAndMoon.dayCycle.currentTime;

        if (time >= start && time < end)
        {
            foreach (var connect in connectDatas)
                connect.obj.SetActive(connect.active);
        }
        else
        {
            foreach (var connect in connectDatas)
                connect.obj.SetActive(!connect.active);
        }
    }
}
