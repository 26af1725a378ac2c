using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class OrderRecipientInformation
{
	public string Name;        //Recipient's Name. May only contain letters, numbers and hyphens. Max 64 characters
	public string Attention;   //Optional. Information for shipper. Do not include customer information. Max 64 characters
	public string Street;      //Recipient's street and number. Max 50 characters
	public string Street2;     //Optional. Additional street information. Max 50 characters
	public string Zip;         //Recipients zip code. May only contain letters, numbers and hyphens. Max 10 characters
	public string City;        //Recipient's city. Max 50 characters
	public string CountryCode; //Recipient's full country name. E.g. "Denmark"
	public string Auxiliary;   //Optional. Contains information about auxiliary services for upgraded delivery. Max 40 characters
}

[System.Serializable]
public class OrderProduct
{
	/// <summary>
	/// Left at 0 it still serializes, since an int cannot be omitted.
	/// </summary>
	public int ProductId;          //Id of product. If no ProductId is specified, then the product closest to top of the order item will be used
	public string DeliveryMethod ; //Optional. If different from the default value, specify a delivery method. Refer to the product page for information about supported delivery methods
}

[System.Serializable]
public class GoGiftOrderItem
{
	public OrderRecipientInformation RecipientInformation;
	/// <summary>
	/// Being ints, the optional fields below are sent as 0 when not set, never left out.
	/// </summary>
	public int Quantity;                //The number of items to order
	public int ItemValue;               //The monetary value of the item
	public OrderProduct Product;        //Optional. If omitted GiftStar will select an appropriate product based on NumberItems and ItemValue
	public int GiftwrapQuantity;        //Optional. Specifies the number of gift wrapped presents to send. If omitted, the "GiftwrapPresent" value from the first product will be used as default    
	public string OrderItemReference;   //Optional. Reference number for user convenience. Either a valid string reference or null.
}

/// <summary>
/// Root of the order request body; the list starts empty so items can be added straight away.
/// </summary>
[System.Serializable]
public class GoGiftOrderSchema
{
	public List<GoGiftOrderItem> OrderItems = new List<GoGiftOrderItem>();
}
