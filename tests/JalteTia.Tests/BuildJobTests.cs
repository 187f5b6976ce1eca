using FluentValidation;
using JalteTia.Application.Cashiers.Commands;
using JalteTia.Application.Cashiers.Queries;
using JalteTia.Application.Products.Commands;
using JalteTia.Application.Products.Queries;
using JalteTia.Application.Shifts.Commands;
using JalteTia.Domain.Enums;
using Xunit;

namespace JalteTia.Tests;

public class BuildJobTests
{
    [Fact]
    public async Task Shift_open_cash_movement_and_close_reconcile_expected_cash()
    {
        using var host = new TestHost();
        var manager = await host.Send(new CreateCashierCommand("Mara Admin", "4711", CashierRole.Admin));
        var opened = await host.Send(new OpenShiftCommand(manager.Id, 100m));

        await host.Send(new RecordCashMovementCommand(opened.ShiftId, CashMovementType.In, 30m, "float top-up", manager.Id));
        await host.Send(new RecordCashMovementCommand(opened.ShiftId, CashMovementType.Out, 20m, "supplier", manager.Id));
        var closed = await host.Send(new CloseShiftCommand(opened.ShiftId, 105m));

        Assert.Equal(110m, closed.ExpectedCash);
        Assert.Equal(-5m, closed.Discrepancy);
    }

    [Fact]
    public async Task Second_open_shift_for_the_same_cashier_is_refused()
    {
        using var host = new TestHost();
        var cashier = await host.Send(new CreateCashierCommand("Ana", "1357", CashierRole.Cashier));
        await host.Send(new OpenShiftCommand(cashier.Id, 50m));

        await Assert.ThrowsAsync<ValidationException>(() => host.Send(new OpenShiftCommand(cashier.Id, 50m)));
    }

    [Fact]
    public async Task Cash_movement_needs_a_supervisor()
    {
        using var host = new TestHost();
        var cashier = await host.Send(new CreateCashierCommand("Ana", "1357", CashierRole.Cashier));
        var opened = await host.Send(new OpenShiftCommand(cashier.Id, 50m));

        await Assert.ThrowsAsync<ValidationException>(() =>
            host.Send(new RecordCashMovementCommand(opened.ShiftId, CashMovementType.Out, 5m, "lunch", cashier.Id)));
    }

    [Fact]
    public async Task Created_cashier_logs_in_with_its_pin_only()
    {
        using var host = new TestHost();
        var created = await host.Send(new CreateCashierCommand("Ivo", "2468", CashierRole.Cashier));

        var ok = await host.Send(new VerifyPinQuery("2468"));
        var wrong = await host.Send(new VerifyPinQuery("9999"));

        Assert.NotNull(ok);
        Assert.Equal(created.Id, ok!.CashierId);
        Assert.Null(wrong);
    }

    [Fact]
    public async Task Product_in_a_new_category_is_listed_and_an_invalid_one_refused()
    {
        using var host = new TestHost();
        var category = await host.Send(new CreateCategoryCommand("Drinks", null, 1));
        await host.Send(new CreateProductCommand("Cola 0.5", "5901234123457", null, 2.50m, "A", "kom", category.Id, true, 0m, null));

        var listed = await host.Send(new GetProductsQuery(CategoryId: category.Id));
        Assert.Contains(listed, p => p.Name == "Cola 0.5");

        await Assert.ThrowsAsync<ValidationException>(() =>
            host.Send(new CreateProductCommand("", null, null, -1m, "A", "kom", category.Id, false, 0m, null)));
    }
}
