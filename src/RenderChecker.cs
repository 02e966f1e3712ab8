/*
 * Adds three instances of a nested test component to this object at start and keeps them in a
 * list. It also advances a one-second timer from OnWillRenderObject, which Unity calls for each
 * camera about to render the object.
 */
using UnityEngine;
using System.Collections.Generic;

public class RenderChecker : MonoBehaviour
{
  //テスト
  TestClass test1;
  TestClass test2;
  TestClass test3;
  List<TestClass> _TestClass = new List<TestClass>();
  class TestClass : MonoBehaviour
  {
    public int test;
  }
  float _nextTime;
  // Use this for initialization
  void Start()
  {
    test1 = gameObject.AddComponent<TestClass>();
    test2 = gameObject.AddComponent<TestClass>();
    test3 = gameObject.AddComponent<TestClass>();
    _TestClass.Add(test1);
    _TestClass.Add(test2);
    _TestClass.Add(test3);
    for (int i = 0; i < _TestClass.Count; i++)
    {
    }
  }

  // Update is called once per frame
  void Update()
  {
  }
  void OnWillRenderObject()
  {
    if (_nextTime < Time.time)
    {
      _nextTime = Time.time + 1f;
    }
  }
}
