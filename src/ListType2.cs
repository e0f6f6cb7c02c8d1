/*
 * Builds scrollable lists of toggles or sliders from a list of names by cloning template objects
 * into a sibling "Content" container. Each build runs as a coroutine. It clears the old items,
 * waits a frame, creates one item per name with its event wired to the caller's callback, then
 * waits again and forces a layout rebuild. Starting a new build cancels any one still running for
 * that list type. Slider values can later be set by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ListType2 : MonoBehaviour
{
    public GameObject itemPrefab;
    public GameObject sliderPrefab;
    private GameObject curSelectedObj;
    private Coroutine listRoutine;
    private Coroutine sliderListRoutine;
    public void PopulateData(List<string> slotNames, Action<string> callback)
    {
        // Coroutines cannot start on an inactive object, so the request is dropped.
        if (!gameObject.activeInHierarchy) return;
        if (listRoutine != null) StopCoroutine(listRoutine);
        listRoutine = StartCoroutine(ShownList(itemPrefab, slotNames, curSelectedObj, callback));
    }
    private IEnumerator ShownList(GameObject prefab, List<string> fileNames, GameObject curSelectedObj, Action<string> callback)
    {
        // The template must share its parent with a child named "Content", which receives the
        // clones.
        Transform parent = prefab.transform.parent.Find("Content");
        RemoveAllChildren(parent.gameObject);
        // Destroy takes effect at the end of the frame, so the wait lets the old items go before
        // new ones are added.
        yield return new WaitForEndOfFrame();
        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject slotObj = Instantiate(prefab, parent);
                slotObj.SetActive(true);
                slotObj.GetComponentInChildren<Text>().text = item;
                // Each listener captures its own item and slotObj. It ignores isOn, so any toggle
                // change reports the item, shows that item's child-0 image and hides the one on
                // the previously picked item. That selection is held in the curSelectedObj
                // parameter, which all listeners from this build share.
                slotObj.GetComponent<Toggle>().onValueChanged.AddListener((isOn) =>
                {
                    callback.Invoke(item);//Choose and Go
                    slotObj.transform.GetChild(0)?.GetComponent<Image>().gameObject.SetActive(true);
                    if (curSelectedObj != null)
                    {
                        curSelectedObj.transform.GetChild(0)?.GetComponent<Image>().gameObject.SetActive(false);
                    }
                    curSelectedObj = slotObj;
                });
            }
        }
        
        yield return new WaitForEndOfFrame();
        // The rebuild runs on Content's parent one frame after creation, so the new items' sizes
        // are taken into account.
        RectTransform rt = parent.parent.GetComponent<RectTransform>();
        if (rt != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }

    public void PopulateSliderData(List<string> slotNames, Action<string, float> callback)
    {
        if (!gameObject.activeInHierarchy) return;
        if (sliderListRoutine != null) StopCoroutine(sliderListRoutine);
        sliderListRoutine = StartCoroutine(ShownSliderList(sliderPrefab, slotNames, curSelectedObj, callback));
    }
    private IEnumerator ShownSliderList(GameObject prefab, List<string> fileNames, GameObject curSelectedObj, Action<string, float> callback)
    {
        Transform parent = prefab.transform.parent.Find("Content");
        RemoveAllChildren(parent.gameObject);
        yield return new WaitForEndOfFrame();
        if (fileNames.Count > 0)
        {
            foreach (var item in fileNames)
            {
                GameObject slotObj = Instantiate(prefab, parent);
                slotObj.SetActive(true);
                slotObj.GetComponentInChildren<Text>().text = item;
                slotObj.GetComponentInChildren<Slider>().onValueChanged.AddListener((value) =>
                {
                    // Passes the item's name along with the slider's new value.
                    callback.Invoke(item, value);
                });
            }
        }
        yield return new WaitForEndOfFrame();
        RectTransform rt = parent.parent.GetComponent<RectTransform>();
        if (rt != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
        }
    }
    public void SetSliderListItem(int k, float v)
    {
        Transform parent = sliderPrefab.transform.parent.Find("Content");
        // k is the child index within Content and must be less than its child count.
        Transform slotTrans = parent.GetChild(k);
        if (slotTrans != null)
        {
            // Setting value through the property fires onValueChanged, so the list's callback runs
            // as well.
            slotTrans.GetComponentInChildren<Slider>().value = v;
        }
    }
    public void RemoveAllChildren(GameObject parent)
    {
        // The count is read once. Destroy is deferred, so the children keep their indices for the
        // whole loop.
        int childCount = parent.transform.childCount;
        for (int i = 0; i < childCount; ++i)
        {
            Transform child = parent.transform.GetChild(i);
            if (child.gameObject != parent)
            {
                // The child is deactivated first so it disappears at once, even though the Destroy
                // is deferred.
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }
        }
    }
}
