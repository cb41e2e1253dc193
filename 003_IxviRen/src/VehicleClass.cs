/*
 * Defines byte-sized vehicle categories, implicitly numbered from zero in declaration order.
 */
namespace IxviRen
{
	public enum VehicleClass : byte
	{
		Car,
		Motorcycle,
		DeliverVan,
		Unidentified,
		Truck,
		TruckWithTrailer,
		Semitrailer,
		Bus,
		CarWithTrailer
	}
}
