using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace JalteTia.Infrastructure.Migrations
{
    /// <inheritdoc />
    public partial class AddHotelFoundation : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped in dependency order: RoomAmenities and RoomBedSlots first, since they
            // reference the Amenities, BedTypes and Rooms tables dropped after them.
            migrationBuilder.DropTable(
                name: "RoomAmenities");

            migrationBuilder.DropTable(
                name: "RoomBedSlots");

            migrationBuilder.DropTable(
                name: "Amenities");

            migrationBuilder.DropTable(
                name: "BedTypes");

            // Rooms goes before HotelFloors and RoomTypes, which it references.
            migrationBuilder.DropTable(
                name: "Rooms");

            migrationBuilder.DropTable(
                name: "HotelFloors");

            migrationBuilder.DropTable(
                name: "RoomTypes");
        }
    }
}
