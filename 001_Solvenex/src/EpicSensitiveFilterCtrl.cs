/*
 * An Epic-specific sensitive-word filter that inherits all behaviour unchanged.
 */
using BaiduTextCensor;
using ND;
using System;
using UnityEngine;
using Object = System.Object;

namespace Solvenex
{
    public class EpicSensitiveFilterCtrl : SensitiveWordFilterCtrl
    {

    }
}
